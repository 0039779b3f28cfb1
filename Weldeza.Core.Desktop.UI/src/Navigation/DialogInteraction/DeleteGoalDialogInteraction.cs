/*
 * Takes no input (Unit) and builds a goal-deletion confirmation dialog with Delete as the primary
 * button and Cancel set by name as the secondary button; the result is a nullable bool.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class DeleteGoalDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public DeleteGoalDialogInteraction()
            : base(_ => new SimpleDialogViewModel(
                Resources.DeleteGoalTitle,
                Resources.DeleteGoalMessage,
                Resources.Delete,
                SecondaryButtonText: Resources.Cancel))
        {
        }
    }
}
