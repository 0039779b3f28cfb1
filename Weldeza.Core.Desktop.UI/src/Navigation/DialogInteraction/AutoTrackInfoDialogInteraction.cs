/*
 * Maps an auto-track button view model input straight into an AutoTrackInfoDialogViewModel, so the
 * info dialog carries that button view model; the result is a nullable bool.
 */
using System.Reactive;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class AutoTrackInfoDialogInteraction : ViewModelInteraction<AutoTrackInfoDialogViewModel, AutoTrackButtonViewModel, bool?>
    {
        public AutoTrackInfoDialogInteraction()
            : base(autoTrackButtonViewModel => new AutoTrackInfoDialogViewModel(autoTrackButtonViewModel))
        {
        }
    }
}
