/*
 * Takes no input (Unit) and builds a project-archiving confirmation dialog with Archive as the
 * primary button and No set by name as the secondary button; the caller gets a nullable bool.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class ArchiveProjectDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>
    {
        public ArchiveProjectDialogInteraction()
            : base(_ => new SimpleDialogViewModel(
                Resources.ArchiveProject,
                Resources.ConfirmArchiveProjectMessage,
                Resources.Archive,
                SecondaryButtonText: Resources.No))
        {
        }
    }
}
