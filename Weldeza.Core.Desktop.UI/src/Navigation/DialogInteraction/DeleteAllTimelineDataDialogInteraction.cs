/*
 * Takes no input (Unit) and builds an "are you sure" dialog before deleting all timeline data,
 * with the delete action as primary and Cancel set by name as the secondary button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class DeleteAllTimelineDataDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public DeleteAllTimelineDataDialogInteraction()
            : base(_ => new SimpleDialogViewModel(
                Resources.AreYouSure,
                Resources.DeleteAllTimelineDataConfirmation,
                Resources.DeleteAllTimelineData,
                SecondaryButtonText: Resources.Cancel))
        {
        }
    }
}
