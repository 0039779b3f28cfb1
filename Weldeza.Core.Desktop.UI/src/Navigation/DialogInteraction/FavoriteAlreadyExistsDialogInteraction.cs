/*
 * Takes no input (Unit) and builds a fixed dialog saying the favorite already exists, with only an
 * OK button and a nullable bool result.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public sealed class FavoriteAlreadyExistsDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public FavoriteAlreadyExistsDialogInteraction()
            : base(_ => new SimpleDialogViewModel(Resources.FavoriteAlreadyExistsTitle, Resources.FavoriteAlreadyExists, Resources.Ok))
        {
        }
    }
}
