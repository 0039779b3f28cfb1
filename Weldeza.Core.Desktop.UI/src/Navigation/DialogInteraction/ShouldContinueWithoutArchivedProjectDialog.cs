/*
 * Asks whether to create a time entry without its archived project.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class ShouldContinueWithoutArchivedProjectDialog()
        : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ => getViewModel())
    {
        /// <summary>
        /// The dialog has no title and no close button. Its primary button creates the entry
        /// without a project and its secondary button is Cancel.
        /// </summary>
        private static SimpleDialogViewModel getViewModel()
            => new (null,
                Resources.YouAreTryingToCreateTimeEntryWithArchivedProject,
                Resources.CreateWithoutProject,
                null,
                Resources.Cancel);
    }
}
