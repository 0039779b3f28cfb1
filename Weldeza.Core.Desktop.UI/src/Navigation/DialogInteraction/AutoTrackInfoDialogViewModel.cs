/*
 * Extends the simple dialog record with a fixed title, auto-track instructions and an OK button,
 * and exposes the auto-track button view model given at construction as a get-only property that
 * also takes part in the record's generated equality.
 */
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public record AutoTrackInfoDialogViewModel : SimpleDialogViewModel
    {
        public AutoTrackButtonViewModel AutoTrackButtonViewModel { get; }

        public AutoTrackInfoDialogViewModel(
            AutoTrackButtonViewModel autoTrackButtonViewModel)
            : base(Resources.SelectAppToTrack, Resources.AutoTrackInstructions, Resources.Ok)
        {
            AutoTrackButtonViewModel = autoTrackButtonViewModel;
        }
    }
}
