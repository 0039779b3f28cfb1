/*
 * Tells whether the edit dialog adds a new entry or edits one.
 */
namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public enum EditTimeEntryDialogMode
    {
        AddNewTimeEntry,
        EditExistingTimeEntry
    }
}
