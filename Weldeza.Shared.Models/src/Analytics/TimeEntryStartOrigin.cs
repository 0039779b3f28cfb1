/*
 * Lists every place a time entry can be started from, numbered implicitly from 0 in declaration
 * order, so inserting or reordering members shifts every later value. Many of these positions
 * match the hand-set numbers in ContinueTimeEntryMode, and reordering would end that match.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum TimeEntryStartOrigin
    {
        TimerPlayButton,
        ManualModeAddButton,
        MiniTimerPlayButton,
        /// <summary>
        /// This is position 3, the same number ContinueTimeEntryMode gives its
        /// SingleTimeEntryContinueButton.
        /// </summary>
        SingleTimeEntryContinueButton,
        TimeEntriesGroupContinueButton,
        TimerDescription,
        TimerDescriptionSuggestion,
        KeyboardShortcutNew,
        KeyboardGlobalShortcutStart,
        KeyboardShortcutContinueMostRecent,
        /// <summary>
        /// Position 10, equal to ContinueTimeEntryMode.CalendarFromEvent.
        /// </summary>
        CalendarFromEvent,
        CalendarDragToCreate,
        CalendarNotification,
        CalendarContextMenuFromBlockEnd,
        CalendarContextMenuContinue,
        CalendarFillGap,
        CalendarContextMenuCopyExternalCalendarEvent,
        CalendarContextMenuStartFromExternalCalendarEvent,
        CalendarCreateTimeEntryByDragDropExternalCalendarEvent,
        Deeplink,
        CogwheelMenuNew,
        CogwheelMenuContinue,
        ReminderNotification,
        IdleNotification,
        Autotracking,
        PomodoroService,
        PomodoroNotification,
        FavoriteClick,
        PublicFavoriteClick,
        FavoriteShortcut,
        PublicFavoriteShortcut,
        /// <summary>
        /// Position 31, equal to ContinueTimeEntryMode.CommandLine; TaskbarNew and JumpListNew
        /// follow at 32 and 33.
        /// </summary>
        CommandLine,
        TaskbarNew,
        JumpListNew,
        JumpListRecent,
        JumpListFrequent,
        JumpListFavorites,
        SplitView,
        ExternalCalendarEventSuggestion,
        SharedTimeEntrySuggestion,
        TimelineActivityPopup,
        PomodoroView
    }
}
