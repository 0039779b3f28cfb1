/*
 * Shows a dialog model supplied by the caller. The same instance is returned on every request.
 */
using System.Reactive;
using ReactiveUI.Fody.Helpers;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class SimpleDialogInteraction(SimpleDialogViewModel viewModel)
        : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ => viewModel);
}
