/*
 * Shows an export or import result whose text comes entirely from the input tuple, the first item
 * as title and the second as content, with a single OK button.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public sealed class ExportImportResultDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, (string, string), bool?>
    {
        public ExportImportResultDialogInteraction()
            : base(getViewModel)
        {
        }

        private static SimpleDialogViewModel getViewModel((string, string) input)
            => new SimpleDialogViewModel(input.Item1, input.Item2, Resources.Ok);
    }
}
