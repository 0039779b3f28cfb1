/*
 * Turns the outcome of deleting all timeline data into a dialog: each result.Select call gets one
 * mapping for success and one for failure, choosing the matching title and then the matching
 * message. Primary and close button texts are set to null, so the only button text given is the
 * secondary OK.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class DeleteAllTimelineDataResultDialogInteraction
        : ViewModelInteraction<SimpleDialogViewModel, Result<Unit, DeleteAllTimelineDataFailure>, bool?>
    {
        public DeleteAllTimelineDataResultDialogInteraction()
            : base(result => new SimpleDialogViewModel(
                result.Select(
                    success => Resources.DeleteAllTimelineDataSuccessTitle,
                    failure => Resources.DeleteAllTimelineDataFailureTitle),
                result.Select(
                    success => Resources.DeleteAllTimelineDataSuccess,
                    failure => Resources.DeleteAllTimelineDataFailure),
                PrimaryButtonText: null,
                CloseButtonText: null,
                SecondaryButtonText: Resources.Ok)
        ){ }
    }
}
