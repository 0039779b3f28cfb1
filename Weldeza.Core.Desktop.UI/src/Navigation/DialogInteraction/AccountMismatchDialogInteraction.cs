/*
 * Builds a simple dialog from an email input, formatting the email into the mismatched-user
 * message and offering try-again and cancel buttons, with a nullable bool result.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public sealed class AccountMismatchDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Email, bool?>
    {
        public AccountMismatchDialogInteraction()
            : base(email => new SimpleDialogViewModel(Resources.TokenResetMismatchedUserTitle, string.Format(Resources.TokenResetMismatchedUserMessage, email), Resources.TryAgain, Resources.Cancel))
        {
        }
    }
}
