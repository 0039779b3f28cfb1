/*
 * Builds a dialog with no title (Title is null) that asks whether to discard editing changes, with
 * Discard as the primary button and Back as the close button; the input is Unit and the result a
 * nullable bool.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class DiscardUnsavedChangesDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public DiscardUnsavedChangesDialogInteraction()
            : base(_ => new SimpleDialogViewModel(
                            Title: null,
                            ContentText: Resources.DiscardEditingChanges,
                            PrimaryButtonText: Resources.Discard,
                            CloseButtonText: Resources.Back))
        {
        }
    }
}
