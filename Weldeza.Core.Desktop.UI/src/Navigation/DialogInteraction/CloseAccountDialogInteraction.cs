/*
 * Takes no input (Unit) and builds an "are you sure" dialog for closing the account, with Close
 * Account as primary and Cancel set by name as secondary.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class CloseAccountDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public CloseAccountDialogInteraction()
            : base(_ => new SimpleDialogViewModel(
                Resources.AreYouSure,
                Resources.CloseAccountConfirmation,
                Resources.CloseAccount,
                SecondaryButtonText: Resources.Cancel))
        {
        }
    }
}
