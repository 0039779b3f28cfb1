/*
 * Confirmation shown before starting a new focus session. Each request builds a new dialog with
 * Yes as the primary button, No as the secondary button, and no close button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class PomodoroStartNewSessionConfirmationDialogInteraction()
        : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ => 
            new (Resources.StartingNewFocusTitle, 
                Resources.StartingNewFocusMessage,
                Resources.Yes,
                null,
                Resources.No));
}
