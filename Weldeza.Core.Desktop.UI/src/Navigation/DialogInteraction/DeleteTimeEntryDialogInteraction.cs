/*
 * Builds the confirmation dialog for deleting time entries from the number of entries to delete,
 * with the delete text as the primary action and Cancel as the dismiss button.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    /// <summary>
    /// A count of exactly 1 uses the singular texts; any other count, including 0, uses the
    /// formatted plural texts.
    /// </summary>
    public class DeleteTimeEntryDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, int, bool?>
    {
        /// <summary>
        /// The count fills both the title and the primary button through string.Format, so a count
        /// of 3 puts 3 into both plural texts. No secondary button text is passed.
        /// </summary>
        public DeleteTimeEntryDialogInteraction()
            : base(
                numberOfTimeEntries => new SimpleDialogViewModel(
                    Title: numberOfTimeEntries == 1
                        ? Resources.DeleteTimeEntryQuestion
                        : string.Format(Resources.DeleteMultipleTimeEntries, numberOfTimeEntries),
                    ContentText: Resources.DeletedTimeEntriesCannotBeRestored,
                    PrimaryButtonText: numberOfTimeEntries == 1
                        ? Resources.DeleteEntry
                        : string.Format(Resources.DeleteNTimeEntries, numberOfTimeEntries),
                    CloseButtonText: Resources.Cancel))
        {
        }
    }
}
