/*
 * Names the menu a time entry split was started from, numbered from zero.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum SplitTimeEntryOrigin
    {
        CalendarBlockMenu,
        ListItemMenu,
        TimerMenu
    }
}
