/*
 * User preferences as exchanged with the server, all read-only. They cover display formats, timer
 * input behaviour, window and calendar options, the autotracker, reminders, idle detection,
 * hotkeys, the activity timeline, pomodoro and the goals view. The type carries the ProjectId and
 * TaskId inherited from IProjectRelated and, separately, a DefaultProjectTask member.
 */
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Shared.Models.Networking;

public interface INetworkingPreferences : IProjectRelated
{
    public TimeFormat TimeOfDayFormat { get; }
    public DateFormat DateFormat { get; }
    public DurationFormat DurationFormat { get; }
    public bool CollapseTimeEntries { get; }
    public bool RecordTimeline { get; }
    public ModifyOnStartTimeChange ModifyOnStartTimeChange { get; }
    public TimeEntryStartStopInputMode TimeEntryStartStopInputMode { get; }
    public bool StopEntryOnShutdown { get; }
    public bool KeepWindowOnTop { get; }
    public bool RunAppOnStartup { get; }
    public bool ShowEventsInCalendar { get; }
    /// <summary>
    /// Theme uses UiMode, so an unset value reads as Default, the first member, and not as Light or
    /// Dark.
    /// </summary>
    public UiMode Theme { get; }
    public CalendarZoomLevel CalendarZoomLevel { get; }
    public bool UseMiniTimer { get; }
    public bool AutotrackingEnabled { get; }
    public NetworkingAutotrackingRule[] AutotrackingRules { get; }
    /// <summary>
    /// Both calendar snap settings take SnapTime values: NoSnapping, or one, five or fifteen
    /// minutes.
    /// </summary>
    public SnapTime CalendarSnapInitialLocation { get; }
    public SnapTime CalendarSnapDuration { get; }
    public StartShortcutMode StartShortcutMode { get; }
    public bool ProjectShortcutEnabled { get; }
    public bool TagsShortcutEnabled { get; }
    public bool SharingShortcutEnabled { get; }
    public TimeEntryDisplayMode TimeEntryDisplayMode { get; }
    public bool TimeEntryGhostSuggestionsEnabled { get; }
    public bool IsSummaryTotalViewVisible { get; }
    public SummaryTotalMode SummaryTotalMode { get; }
    public bool ReminderEnabled { get; }
    /// <summary>
    /// The reminder interval is a whole number of minutes, so an interval of 90 means an hour and a
    /// half.
    /// </summary>
    public int ReminderIntervalInMinutes { get; }
    public TimeOfDayPeriod ReminderPeriod { get; }
    public WeekDaysCollection ReminderDays { get; }
    public bool IdleDetectionEnabled { get; }
    public int IdleDetectionIntervalInMinutes { get; }
    public HotKey StopContinueKeyboardShortcut { get; }
    public HotKey StopStartKeyboardShortcut { get; }
    public HotKey ShowHideWeldezaKeyboardShortcut { get; }
    public bool ActivityTimelineSyncEvents { get; }
    public ActivityTimelineGroupingMethod ActivityTimelineGroupingMethod { get; }
    /// <summary>
    /// Takes the 15, 30 or 60 minute steps of ActivityTimelineGroupingInterval, held as enum
    /// members 0 to 2 and not as minutes.
    /// </summary>
    public ActivityTimelineGroupingInterval ActivityTimelineGroupingInterval { get; }
    public bool PomodoroEnabled { get; }
    /// <summary>
    /// Focus and break lengths are whole minutes; for example, 25 and 5 add up to 30 minutes for
    /// one focus and one break.
    /// </summary>
    public int PomodoroFocusIntervalInMinutes { get; }
    public int PomodoroBreakIntervalInMinutes { get; }
    public bool PomodoroCountdownTimer { get; }
    public bool PomodoroTrackBreaksAsTimeEntries { get; }
    public bool PomodoroAutoStartFocus { get; }
    public bool PomodoroAutoStartBreak { get; }
    public bool PomodoroShowNotifications { get; }
    public string PomodoroFocusSound { get; }
    public bool PomodoroGlobalSoundEnabled { get; }
    public bool IsGoalsViewExpanded { get; }
    public bool IsGoalsViewVisible { get; }
    public bool AutoTrackerDelayEnabled { get; }
    /// <summary>
    /// This is the only interval here counted in seconds, while the reminder, idle and pomodoro
    /// intervals are in minutes, so convert before comparing them.
    /// </summary>
    public int AutoTrackerDelayInSeconds { get; }
    public bool AutoTrackerStopOnNoRuleMatchEnabled { get; }
    public bool ShownNativeWeldeza20AwarenessNudge { get; }
    /// <summary>
    /// Sits alongside the ProjectId and TaskId inherited from IProjectRelated; both are read-only
    /// here.
    /// </summary>
    public DefaultProjectTask DefaultProjectTask { get; }
}
