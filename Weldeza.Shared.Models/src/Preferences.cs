/*
 * Holds one immutable snapshot of user preferences, with a settable sync-status property beside
 * most values so each setting's sync state can change without rebuilding the object. The
 * constructor takes one long flat list of arguments. It copies most of them straight into
 * properties and folds related groups into DefaultProjectSettings, ReminderSettings,
 * IdleDetectionSettings, ActivityTimelineSettings and PomodoroSettings objects. It validates
 * nothing, and it assigns no per-property sync status, so those start at their type's default
 * until a caller sets them.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Models.Reminders;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Shared.Models
{
    /// <summary>
    /// Preferences has two levels of sync state: SyncStatus and LastSyncErrorMessage describe the
    /// whole object, while each PropertySyncStatus property tracks one setting, or one field inside
    /// a grouped setting. Values are get-only, so changing a preference means building a new
    /// instance; only the status properties can be written afterwards.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// The three format settings and CollapseTimeEntries have no paired sync-status property,
        /// unlike every setting from RecordTimeline onwards.
        /// </summary>
        public TimeFormat TimeOfDayFormat { get; }
        public DateFormat DateFormat { get; }
        public DurationFormat DurationFormat { get; }
        public bool CollapseTimeEntries { get; }
        public bool RecordTimeline { get; }
        /// <summary>
        /// Each value-and-status pair follows one rule: the value is fixed at construction, and its
        /// status is set later by whoever tracks pending changes.
        /// </summary>
        public PropertySyncStatus RecordTimelineSyncStatus { get; set; }
        public ModifyOnStartTimeChange ModifyOnStartTimeChange { get; }
        public PropertySyncStatus ModifyOnStartTimeChangeSyncStatus { get; set; }
        public TimeEntryStartStopInputMode TimeEntryStartStopInputMode { get; }
        public PropertySyncStatus TimeEntryStartStopInputModeSyncStatus { get; set; }
        public bool StopEntryOnShutdown { get; }
        public PropertySyncStatus StopEntryOnShutdownSyncStatus { get; set; }
        public bool KeepWindowOnTop { get; }
        public PropertySyncStatus KeepWindowOnTopSyncStatus { get; set; }
        public bool RunAppOnStartup { get; }
        public PropertySyncStatus RunAppOnStartupSyncStatus { get; set; }
        public bool ShowEventsInCalendar { get; }
        public PropertySyncStatus ShowEventsInCalendarSyncStatus { get; set; }
        public UiMode Theme { get; }
        public PropertySyncStatus ThemeSyncStatus { get; set; }
        public CalendarZoomLevel CalendarZoomLevel { get; }
        public PropertySyncStatus CalendarZoomLevelSyncStatus { get; set; }
        /// <summary>
        /// The grouped default-project setting has two statuses, one for the project id and one for
        /// the task id, so each id can be tracked on its own.
        /// </summary>
        public DefaultProjectSettings DefaultProjectSettings { get; }
        public PropertySyncStatus DefaultProjectIdSyncStatus { get; set; }
        public PropertySyncStatus DefaultTaskIdSyncStatus { get; set; }
        public bool UseMiniTimer { get; }
        public PropertySyncStatus UseMiniTimerSyncStatus { get; set; }
        public bool AutotrackingEnabled { get; }
        public PropertySyncStatus AutotrackingEnabledSyncStatus { get; set; }
        /// <summary>
        /// This status has no matching value property in this class; the rules it refers to are not
        /// held here.
        /// </summary>
        public PropertySyncStatus AutotrackingRulesSyncStatus { get; set; }
        public SnapTime CalendarSnapInitialLocation { get; }
        public PropertySyncStatus CalendarSnapInitialLocationSyncStatus { get; set; }
        public SnapTime CalendarSnapDuration { get; }
        public PropertySyncStatus CalendarSnapDurationSyncStatus { get; set; }
        public StartShortcutMode StartShortcutMode { get; }
        public PropertySyncStatus StartShortcutModeSyncStatus { get; set; }
        public bool ProjectShortcutEnabled { get; }
        public PropertySyncStatus ProjectShortcutEnabledSyncStatus { get; set; }
        public bool TagsShortcutEnabled { get; }
        public PropertySyncStatus TagsShortcutEnabledSyncStatus { get; set; }
        public bool SharingShortcutEnabled { get; }
        public PropertySyncStatus SharingShortcutEnabledSyncStatus { get; set; }
        public TimeEntryDisplayMode TimeEntryDisplayMode { get; }
        public PropertySyncStatus TimeEntryDisplayModeSyncStatus { get; set; }
        public bool TimeEntryGhostSuggestionsEnabled { get; }
        public PropertySyncStatus TimeEntryGhostSuggestionsEnabledSyncStatus { get; set; }
        public bool IsSummaryTotalViewVisible { get; }
        public PropertySyncStatus IsSummaryTotalViewVisibleSyncStatus { get; set; }
        public SummaryTotalMode SummaryTotalMode { get; }
        public PropertySyncStatus SummaryTotalModeSyncStatus { get; set; }
        /// <summary>
        /// The four reminder statuses match the four reminder constructor arguments: enabled flag,
        /// interval in minutes, period and days.
        /// </summary>
        public ReminderSettings ReminderSettings { get; }
        public PropertySyncStatus ReminderEnabledSyncStatus { get; set; }
        public PropertySyncStatus ReminderIntervalInMinutesSyncStatus { get; set; }
        public PropertySyncStatus ReminderPeriodSyncStatus { get; set; }
        public PropertySyncStatus ReminderDaysSyncStatus { get; set; }
        /// <summary>
        /// Idle detection is grouped from two arguments, its enabled flag and its interval in
        /// minutes, and each has its own status.
        /// </summary>
        public IdleDetectionSettings IdleDetectionSettings { get; }
        public PropertySyncStatus IdleDetectionEnabledSyncStatus { get; set; }
        public PropertySyncStatus IdleDetectionIntervalInMinutesSyncStatus { get; set; }
        public HotKey StopContinueKeyboardShortcut { get; }
        public PropertySyncStatus StopContinueKeyboardShortcutSyncStatus { get; set; }
        public HotKey StopStartKeyboardShortcut { get; }
        public PropertySyncStatus StopStartKeyboardShortcutSyncStatus { get; set; }
        public HotKey ShowHideWeldezaKeyboardShortcut { get; }
        public PropertySyncStatus ShowHideWeldezaKeyboardShortcutSyncStatus { get; set; }
        /// <summary>
        /// The three activity-timeline statuses match the sync-events flag, the grouping method and
        /// the grouping interval passed to ActivityTimelineSettings.
        /// </summary>
        public ActivityTimelineSettings ActivityTimelineSettings { get; }
        public PropertySyncStatus ActivityTimelineSyncEventsSyncStatus { get; set; }
        public PropertySyncStatus ActivityTimelineGroupingMethodSyncStatus { get; set; }
        public PropertySyncStatus ActivityTimelineGroupingIntervalSyncStatus { get; set; }
        /// <summary>
        /// The ten pomodoro statuses below match, one for one, the ten pomodoro arguments that the
        /// constructor packs into PomodoroSettings.
        /// </summary>
        public PomodoroSettings PomodoroSettings { get; }
        public PropertySyncStatus PomodoroEnabledSyncStatus { get; set; }
        public PropertySyncStatus PomodoroFocusIntervalInMinutesSyncStatus { get; set; }
        public PropertySyncStatus PomodoroBreakIntervalInMinutesSyncStatus { get; set; }
        public PropertySyncStatus PomodoroCountdownTimerSyncStatus { get; set; }
        public PropertySyncStatus PomodoroTrackBreaksAsTimeEntriesSyncStatus { get; set; }
        public PropertySyncStatus PomodoroAutoStartFocusSyncStatus { get; set; }
        public PropertySyncStatus PomodoroAutoStartBreakSyncStatus { get; set; }
        public PropertySyncStatus PomodoroShowNotificationsSyncStatus { get; set; }
        public PropertySyncStatus PomodoroFocusSoundSyncStatus { get; set; }
        public PropertySyncStatus PomodoroGlobalSoundEnabledSyncStatus { get; set; }

        public bool IsGoalsViewExpanded { get; }
        public PropertySyncStatus IsGoalsViewExpandedSyncStatus { get; set; }

        public bool IsGoalsViewVisible { get; }
        public PropertySyncStatus IsGoalsViewVisibleSyncStatus { get; set; }

        public bool AutoTrackerDelayEnabled { get; }
        public PropertySyncStatus AutoTrackerDelayEnabledSyncStatus { get; set; }

        /// <summary>
        /// The delay is stored exactly as given; nothing here checks it against
        /// AutoTrackerDelayEnabled or rejects a negative TimeSpan.
        /// </summary>
        public TimeSpan AutoTrackerDelay { get; }
        public PropertySyncStatus AutoTrackerDelaySyncStatus { get; set; }

        public bool AutoTrackerStopOnNoRuleMatchEnabled { get; }
        public PropertySyncStatus AutoTrackerStopOnNoRuleMatchEnabledSyncStatus { get; set; }

        public bool ShownNativeWeldeza20AwarenessNudge { get; }
        public PropertySyncStatus ShownNativeWeldeza20AwarenessNudgeSyncStatus { get; set; }

        /// <summary>
        /// These two describe the whole preferences record rather than one setting, and both are
        /// stored unchanged, so the error message may be null.
        /// </summary>
        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }

        /// <summary>
        /// Arguments are positional, and there are many of the same type (for example, bool), so a
        /// swapped pair compiles silently; add any new parameter to both the signature and the
        /// body, and keep call sites in the same order.
        /// </summary>
        public Preferences(
            TimeFormat timeOfDayFormat,
            DateFormat dateFormat,
            DurationFormat durationFormat,
            bool collapseTimeEntries,
            bool recordTimeline,
            ModifyOnStartTimeChange modifyOnStartTimeChange,
            TimeEntryStartStopInputMode timeEntryStartStopInputMode,
            bool stopEntryOnShutdown,
            bool keepWindowOnTop,
            bool runAppOnStartup,
            bool showEventsInCalendar,
            UiMode theme,
            CalendarZoomLevel calendarZoomLevel,
            long? defaultProjectId,
            long? defaultTaskId,
            bool useMiniTimer,
            bool autotrackingEnabled,
            SnapTime calendarSnapInitialLocation,
            SnapTime calendarSnapDuration,
            StartShortcutMode startShortcutMode,
            bool projectShortcutEnabled,
            bool tagsShortcutEnabled,
            bool sharingShortcutEnabled,
            TimeEntryDisplayMode timeEntryDisplayMode,
            bool timeEntryGhostSuggestionsEnabled,
            bool isSummaryTotalViewVisible,
            SummaryTotalMode summaryTotalMode,
            bool reminderEnabled,
            int reminderIntervalInMinutes,
            TimeOfDayPeriod reminderPeriod,
            WeekDaysCollection reminderDays,
            bool idleDetectionEnabled,
            int idleDetectionIntervalInMinutes,
            HotKey stopContinueKeyboardShortcut,
            HotKey stopStartKeyboardShortcut,
            HotKey showHideWeldezaKeyboardShortcut,
            bool activityTimelineSyncEvents,
            ActivityTimelineGroupingMethod activityTimelineGroupingMethod,
            ActivityTimelineGroupingInterval activityTimelineGroupingInterval,
            bool pomodoroEnabled,
            int pomodoroFocusIntervalInMinutes,
            int pomodoroBreakIntervalInMinutes,
            bool pomodoroCountdownTimer,
            bool pomodoroTrackBreaksAsTimeEntries,
            bool pomodoroAutoStartFocus,
            bool pomodoroAutoStartBreak,
            bool pomodoroShowNotifications,
            string pomodoroFocusSound,
            bool pomodoroGlobalSoundEnabled,
            bool isGoalsViewExpanded,
            bool isGoalsViewVisible,
            bool autoTrackerDelayEnabled,
            TimeSpan autoTrackerDelay,
            bool autoTrackerStopOnNoRuleMatchEnabled,
            bool shownNativeWeldeza20AwarenessNudge,
            SyncStatus syncStatus,
            string lastSyncErrorMessage)
        {
            TimeOfDayFormat = timeOfDayFormat;
            DateFormat = dateFormat;
            DurationFormat = durationFormat;
            CollapseTimeEntries = collapseTimeEntries;
            RecordTimeline = recordTimeline;
            ModifyOnStartTimeChange = modifyOnStartTimeChange;
            TimeEntryStartStopInputMode = timeEntryStartStopInputMode;
            StopEntryOnShutdown = stopEntryOnShutdown;
            KeepWindowOnTop = keepWindowOnTop;
            RunAppOnStartup = runAppOnStartup;
            ShowEventsInCalendar = showEventsInCalendar;
            Theme = theme;
            CalendarZoomLevel = calendarZoomLevel;
            // Both ids are nullable and are passed through unchanged, so a missing project or task
            // reaches DefaultProjectSettings as null.
            DefaultProjectSettings = new DefaultProjectSettings(defaultProjectId, defaultTaskId);
            UseMiniTimer = useMiniTimer;
            AutotrackingEnabled = autotrackingEnabled;
            CalendarSnapInitialLocation = calendarSnapInitialLocation;
            CalendarSnapDuration = calendarSnapDuration;
            StartShortcutMode = startShortcutMode;
            ProjectShortcutEnabled = projectShortcutEnabled;
            TagsShortcutEnabled = tagsShortcutEnabled;
            SharingShortcutEnabled = sharingShortcutEnabled;
            TimeEntryDisplayMode = timeEntryDisplayMode;
            TimeEntryGhostSuggestionsEnabled = timeEntryGhostSuggestionsEnabled;
            IsSummaryTotalViewVisible = isSummaryTotalViewVisible;
            SummaryTotalMode = summaryTotalMode;
            // Reminder arguments go in their declared order: enabled, interval, period, days.
            ReminderSettings = new ReminderSettings(reminderEnabled, reminderIntervalInMinutes, reminderPeriod, reminderDays);
            // The idle-detection group receives the enabled flag first and then the interval in
            // minutes.
            IdleDetectionSettings = new IdleDetectionSettings(idleDetectionEnabled, idleDetectionIntervalInMinutes);
            StopContinueKeyboardShortcut = stopContinueKeyboardShortcut;
            StopStartKeyboardShortcut = stopStartKeyboardShortcut;
            ShowHideWeldezaKeyboardShortcut = showHideWeldezaKeyboardShortcut;
            ActivityTimelineSettings = new ActivityTimelineSettings(activityTimelineSyncEvents, activityTimelineGroupingMethod, activityTimelineGroupingInterval);
            // PomodoroSettings takes the global-sound flag before the focus sound, the reverse of
            // this constructor's own parameter order, so keep these two arguments in this order
            // when editing.
            PomodoroSettings = new PomodoroSettings(
                pomodoroEnabled,
                pomodoroFocusIntervalInMinutes,
                pomodoroBreakIntervalInMinutes,
                pomodoroCountdownTimer,
                pomodoroTrackBreaksAsTimeEntries,
                pomodoroAutoStartFocus,
                pomodoroAutoStartBreak,
                pomodoroShowNotifications,
                pomodoroGlobalSoundEnabled,
                pomodoroFocusSound);
            // The goals-view and auto-tracker values after the grouped settings are copied
            // directly, with no grouping or checks.
            IsGoalsViewExpanded = isGoalsViewExpanded;
            IsGoalsViewVisible = isGoalsViewVisible;
            AutoTrackerDelayEnabled = autoTrackerDelayEnabled;
            AutoTrackerDelay = autoTrackerDelay;
            AutoTrackerStopOnNoRuleMatchEnabled = autoTrackerStopOnNoRuleMatchEnabled;
            ShownNativeWeldeza20AwarenessNudge = shownNativeWeldeza20AwarenessNudge;
            // The object-level sync fields are assigned last; none of the per-property statuses
            // are touched here.
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
