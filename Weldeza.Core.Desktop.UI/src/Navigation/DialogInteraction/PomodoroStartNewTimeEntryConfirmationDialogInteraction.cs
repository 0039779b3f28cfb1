/*
 * Confirmation shown before starting a new timer. Each request builds a new dialog with Yes as the
 * primary button, No as the secondary button, and no close button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class PomodoroStartNewTimeEntryConfirmationDialogInteraction()
        : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ => 
            new (Resources.StartingNewTimerTitle, 
                Resources.StartingNewTimerMessage,
                Resources.Yes,
                null,
                Resources.No));
}
