/*
 * Parts of the time entry edit UI, with None for no element.
 */
namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public enum EditTimeEntryUiElement
    {
        Description,
        Project,
        Tags,
        Billable,
        Duration,
        StartTime,
        Information,
        None
    }
}
