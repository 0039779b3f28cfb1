using System;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Networking.Models
{
    /// <summary>
    /// The user's synced preferences; the default project and task travel as default_project_task.
    /// </summary>
    internal class Preferences : INetworkingPreferences
    {
        /// <summary>
        /// Enum-typed members travel as snake_case strings through StringEnumConverter. Non-enum
        /// types of Weldeza.Shared, such as HotKey or WeekDaysCollection, travel as text through
        /// Json.TextValueConverter when they have a Parse or From method.
        /// </summary>
        public TimeFormat TimeOfDayFormat { get; set; }
        public DateFormat DateFormat { get; set; }
        public DurationFormat DurationFormat { get; set; }
        public bool CollapseTimeEntries { get; set; }
        public bool RecordTimeline { get; set; }
        public ModifyOnStartTimeChange ModifyOnStartTimeChange { get; set; }
        public TimeEntryStartStopInputMode TimeEntryStartStopInputMode { get; set; }
        public bool StopEntryOnShutdown { get; set; }
        public bool KeepWindowOnTop { get; set; }
        public bool RunAppOnStartup { get; set; }
        public bool ShowEventsInCalendar { get; set; }
        public UiMode Theme { get; set; }
        public CalendarZoomLevel CalendarZoomLevel { get; set; }
        public bool UseMiniTimer { get; set; }
        public bool AutotrackingEnabled { get; set; }
        /// <summary>
        /// Empty, not null, when the JSON omits the list or sends null.
        /// </summary>
        public NetworkingAutotrackingRule[] AutotrackingRules { get; set; } = Array.Empty<NetworkingAutotrackingRule>();
        public SnapTime CalendarSnapInitialLocation { get; set; }
        public SnapTime CalendarSnapDuration { get; set; }
        public StartShortcutMode StartShortcutMode { get; set; }
        public bool ProjectShortcutEnabled { get; set; }
        public bool TagsShortcutEnabled { get; set; }
        public bool SharingShortcutEnabled { get; set; }
        public TimeEntryDisplayMode TimeEntryDisplayMode { get; set; }
        public bool TimeEntryGhostSuggestionsEnabled { get; set; }
        public bool IsSummaryTotalViewVisible { get; set; }
        public SummaryTotalMode SummaryTotalMode { get; set; }
        public bool ReminderEnabled { get; set; }
        /// <summary>
        /// Intervals are stored as sent, and nothing here checks that they are positive.
        /// </summary>
        public int ReminderIntervalInMinutes { get; set; }
        public TimeOfDayPeriod ReminderPeriod { get; set; }
        public WeekDaysCollection ReminderDays { get; set; }
        public bool IdleDetectionEnabled { get; set; }
        public int IdleDetectionIntervalInMinutes { get; set; }
        public HotKey StopContinueKeyboardShortcut { get; set; }
        public HotKey StopStartKeyboardShortcut { get; set; }
        public HotKey ShowHideWeldezaKeyboardShortcut { get; set; }
        public bool ActivityTimelineSyncEvents { get; set; }
        public ActivityTimelineGroupingMethod ActivityTimelineGroupingMethod { get; set; }
        public ActivityTimelineGroupingInterval ActivityTimelineGroupingInterval { get; set; }
        public bool PomodoroEnabled { get; set; }
        public int PomodoroFocusIntervalInMinutes { get; set; }
        public int PomodoroBreakIntervalInMinutes { get; set; }
        public bool PomodoroCountdownTimer { get; set; }
        public bool PomodoroTrackBreaksAsTimeEntries { get; set; }
        public bool PomodoroAutoStartFocus { get; set; }
        public bool PomodoroAutoStartBreak { get; set; }
        public bool PomodoroShowNotifications { get; set; }
        public string PomodoroFocusSound { get; set; }
        public bool PomodoroGlobalSoundEnabled { get; set; }
        public bool IsGoalsViewExpanded { get; set; }
        public bool IsGoalsViewVisible { get; set; }
        public bool AutoTrackerDelayEnabled { get; set; }
        public int AutoTrackerDelayInSeconds { get; set; }
        public bool AutoTrackerStopOnNoRuleMatchEnabled { get; set; }
        public bool ShownNativeWeldeza20AwarenessNudge { get; set; }
        /// <summary>
        /// Null when the JSON has no default_project_task. ProjectId and TaskId below are then null
        /// too.
        /// </summary>
        public DefaultProjectTask DefaultProjectTask { get; set; }
        /// <summary>
        /// Read-only, so reading JSON never sets these two; they only mirror DefaultProjectTask.
        /// When a Preferences is written, Newtonsoft still emits them as project_id and task_id.
        /// </summary>
        public long? ProjectId => DefaultProjectTask?.ProjectId;
        public long? TaskId => DefaultProjectTask?.TaskId;
    }
}
