/*
 * Marks the mode a time entry was started in; None, value 0, is the default.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum TimeEntryStartContext
    {
        None,
        Pomodoro,
        Autotracking
    }
}
