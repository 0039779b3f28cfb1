/*
 * Stop confirmation whose title and message come from the caller as an input pair. The dialog
 * offers Yes as the primary button, No as the secondary button, and no close button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class PomodoroStopConfirmationDialogInteraction()
        : ViewModelInteraction<SimpleDialogViewModel, (string, string), bool?>(getViewModel)
    {
        /// <summary>
        /// The tuple names exist only here. Callers pass a plain string pair with the title first
        /// and the message second.
        /// </summary>
        private static SimpleDialogViewModel getViewModel((string Title, string Info) input)
            => new (input.Title,
                input.Info,
                Resources.Yes,
                null,
                Resources.No);
    }
}
