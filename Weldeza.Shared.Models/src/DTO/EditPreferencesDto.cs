/*
 * Carries a request to change user preferences, one property per setting, covering display
 * formats, calendar, shortcuts, reminders, idle detection, activity timeline, Pomodoro, goals view
 * and auto-tracker options. Every property is typed Option<T> rather than the bare value, so each
 * setting travels inside its own wrapper. The class holds only data and does no validation; the
 * code that reads it decides how each wrapped value is applied.
 */
using System;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Shared.Models.DTO;

public class EditPreferencesDto
{
    public Option<DateFormat> DateFormat { get; set; }
    public Option<DurationFormat> DurationFormat { get; set; }
    /// <summary>
    /// Shared.TimeFormat resolves against the enclosing Weldeza namespace, naming
    /// Weldeza.Shared.TimeFormat rather than a type found through the Settings import.
    /// </summary>
    public Option<Shared.TimeFormat> TimeOfDayFormat { get; set; }
    public Option<bool> CollapseTimeEntries { get; set; }
    public Option<bool> RecordTimeline { get; set; }
    public Option<bool> KeepWindowOnTop { get; set; }
    public Option<bool> RunAppOnStartup { get; set; }
    public Option<bool> StopEntryOnShutdown { get; set; }
    public Option<UiMode> Theme { get; set; }
    public Option<ModifyOnStartTimeChange> ModifyOnStartTimeChange { get; set; }
    public Option<TimeEntryStartStopInputMode> TimeEntryStartStopInputMode { get; set; }
    public Option<bool> ShowEventsInCalendar { get; set; }
    public Option<CalendarZoomLevel> CalendarZoomLevel { get; set; }
    /// <summary>
    /// The wrapped type is long?, so null is itself a value the wrapper can carry, separate from
    /// the state of the wrapper.
    /// </summary>
    public Option<long?> DefaultProjectId { get; set; }
    public Option<long?> DefaultTaskId { get; set; }
    public Option<bool> UseMiniTimer { get; set; }
    public Option<bool> AutotrackingEnabled { get; set; }
    public Option<bool> AutotrackingRulesUpdated { get; set; }
    public Option<SnapTime> CalendarSnapInitialLocation { get; set; }
    public Option<SnapTime> CalendarSnapDuration { get; set; }
    public Option<StartShortcutMode> StartShortcutMode { get; set; }
    public Option<bool> ProjectShortcutEnabled { get; set; }
    public Option<bool> TagsShortcutEnabled { get; set; }
    public Option<bool> SharingShortcutEnabled { get; set; }
    public Option<TimeEntryDisplayMode> TimeEntryDisplayMode { get; set; }
    public Option<bool> TimeEntryGhostSuggestionsEnabled { get; set; }
    public Option<bool> IsSummaryTotalViewVisible { get; set; }
    public Option<SummaryTotalMode> SummaryTotalMode { get; set; }
    public Option<bool> ReminderEnabled { get; set; }
    /// <summary>
    /// A plain count of minutes; nothing here limits its range, so zero or negative values pass
    /// through unchanged.
    /// </summary>
    public Option<int> ReminderIntervalInMinutes { get; set; }
    public Option<TimeOfDayPeriod> ReminderPeriod { get; set; }
    public Option<WeekDaysCollection> ReminderDays { get; set; }
    public Option<bool> IdleDetectionEnabled { get; set; }
    /// <summary>
    /// Minutes as an int, unchecked here like the reminder interval.
    /// </summary>
    public Option<int> IdleDetectionIntervalInMinutes { get; set; }
    public Option<HotKey> StopContinueKeyboardShortcut { get; set; }
    public Option<HotKey> StopStartKeyboardShortcut { get; set; }
    public Option<HotKey> ShowHideWeldezaKeyboardShortcut { get; set; }
    public Option<bool> ActivityTimelineSyncEvents { get; set; }
    public Option<ActivityTimelineGroupingMethod> ActivityTimelineGroupingMethod { get; set; }
    public Option<ActivityTimelineGroupingInterval> ActivityTimelineGroupingInterval { get; set; }
    public Option<bool> PomodoroEnabled { get; set; }
    /// <summary>
    /// The focus and break lengths below are separate minute counts with no check that either is
    /// positive.
    /// </summary>
    public Option<int> PomodoroFocusIntervalInMinutes { get; set; }
    public Option<int> PomodoroBreakIntervalInMinutes { get; set; }
    public Option<bool> PomodoroCountdownTimer { get; set; }
    public Option<bool> PomodoroTrackBreaksAsTimeEntries { get; set; }
    public Option<bool> PomodoroAutoStartFocus { get; set; }
    public Option<bool> PomodoroAutoStartBreak { get; set; }
    public Option<bool> PomodoroShowNotifications { get; set; }
    public Option<string> PomodoroFocusSound { get; set; }
    public Option<bool> PomodoroGlobalSoundEnabled { get; set; }
    public Option<bool> IsGoalsViewExpanded { get; set; }
    public Option<bool> IsGoalsViewVisible { get; set; }
    public Option<bool> AutoTrackerDelayEnabled { get; set; }
    /// <summary>
    /// Held as a TimeSpan, while the flag above holds whether the delay is enabled.
    /// </summary>
    public Option<TimeSpan> AutoTrackerDelay { get; set; }
    public Option<bool> AutoTrackerStopOnNoRuleMatchEnabled { get; set; }

    public Option<bool> ShownNativeWeldeza20AwarenessNudge { get; set; }
}
