/*
 * Takes no input (Unit) and builds a fixed "details missing" dialog about a favorite lacking
 * description and project, with an OK button and a nullable bool result.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public sealed class FavoriteMissingDescriptionAndProjectDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public FavoriteMissingDescriptionAndProjectDialogInteraction()
            : base(_ => new SimpleDialogViewModel(Resources.DetailsMissing, Resources.FavoriteMissingDescriptionAndProject, Resources.Ok))
        {
        }
    }
}
