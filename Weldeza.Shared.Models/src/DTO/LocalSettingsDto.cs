/*
 * Carries one snapshot of the user's preference values as a single immutable value: start-time
 * editing, input mode, reminders, idle detection, proxy, hotkeys, calendar, timers, snapping,
 * shortcuts and activity timeline.
 */
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Reminders;

namespace Weldeza.Shared.Models.DTO
{
    /// <summary>
    /// As a positional record, the parameter order sets the constructor and Deconstruct order, so
    /// inserting or reordering members breaks positional callers; equality compares every member by
    /// value.
    /// </summary>
    public record LocalSettingsDto(
        ModifyOnStartTimeChange ModifyOnStartTimeChange,
        TimeEntryStartStopInputMode TimeEntryStartStopInputMode,
        ReminderSettings Reminder,
        IdleDetectionSettings IdleDetection,
        ProxySettings Proxy,
        bool StopEntryOnShutdown,
        bool KeepWindowOnTop,
        bool ShowEventsInCalendar,
        UiMode UiMode,
        HotKey StopContinueGlobalHotKey,
        HotKey StopStartGlobalHotKey,
        HotKey ShowHideGlobalHotKey,
        CalendarZoomLevel CalendarZoomLevel,
        string DefaultProjectName,
        string DefaultTaskName,
        bool UseMiniTimer,
        bool AutotrackingEnabled,
        PomodoroSettings Pomodoro,
        SnapTime SnapInitialLocation,
        SnapTime SnapDuration,
        StartShortcutMode StartShortcutMode,
        bool ProjectShortcutEnabled,
        bool TagsShortcutEnabled,
        ActivityTimelineSettings ActivityTimeline);
}
