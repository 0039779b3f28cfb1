/*
 * Lists the ways a time entry can be continued, with numbers assigned by hand rather than by
 * order; many of them equal positions in TimeEntryStartOrigin, such as CalendarFromEvent at 10 and
 * CommandLine at 31.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum ContinueTimeEntryMode
    {
        None,
        SingleTimeEntryContinueButton = 3,
        /// <summary>
        /// With no explicit value, this takes 4, one past the member above.
        /// </summary>
        TimeEntriesGroupContinueButton,
        CalendarFromEvent = 10,
        CogwheelMenu = 21,
        KeyboardShortcutNew = 7,
        KeyboardShortcutContinue = 9,
        CalendarContextMenuContinue = 14,
        IdleNotificationDiscardAndContinue = 23,
        PomodoroSessionEndedNotification = 25,
        /// <summary>
        /// This is also 25, the same as the member above, so the two compare equal and can't be
        /// told apart once stored as a number.
        /// </summary>
        LastPomodoroFocusContinued = 25,
        CommandLine = 31,
        TaskbarContinue = 32,
        JumpListContinue = 33
    }
}
