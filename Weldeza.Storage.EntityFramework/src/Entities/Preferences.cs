using System;
using System.Linq;
using System.Reflection;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Reminders;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// The single preferences row. Every setting X has XBackup (the value last agreed with the
    /// server) and XSyncStatus; UpdatePreferencesQuery and the pull merge find them by name.
    /// </summary>
    internal class Preferences : IEntity, IDatabaseSyncable, ISyncUpdatable, ISyncable<INetworkingPreferences>
    {
        public long Id { get; set; }

        public TimeFormat TimeOfDayFormat { get; set; }
        public TimeFormat TimeOfDayFormatBackup { get; set; }
        public PropertySyncStatus TimeOfDayFormatSyncStatus { get; set; }

        public DateFormat DateFormat { get; set; }
        public DateFormat DateFormatBackup { get; set; }
        public PropertySyncStatus DateFormatSyncStatus { get; set; }

        public DurationFormat DurationFormat { get; set; }
        public DurationFormat DurationFormatBackup { get; set; }
        public PropertySyncStatus DurationFormatSyncStatus { get; set; }

        public bool CollapseTimeEntries { get; set; }
        public bool CollapseTimeEntriesBackup { get; set; }
        public PropertySyncStatus CollapseTimeEntriesSyncStatus { get; set; }

        public bool RecordTimeline { get; set; }
        public bool RecordTimelineBackup { get; set; }
        public PropertySyncStatus RecordTimelineSyncStatus { get; set; }

        public ModifyOnStartTimeChange ModifyOnStartTimeChange { get; set; }
        public ModifyOnStartTimeChange ModifyOnStartTimeChangeBackup { get; set; }
        public PropertySyncStatus ModifyOnStartTimeChangeSyncStatus { get; set; }

        public TimeEntryStartStopInputMode TimeEntryStartStopInputMode { get; set; }
        public TimeEntryStartStopInputMode TimeEntryStartStopInputModeBackup { get; set; }
        public PropertySyncStatus TimeEntryStartStopInputModeSyncStatus { get; set; }

        public bool StopEntryOnShutdown { get; set; }
        public bool StopEntryOnShutdownBackup { get; set; }
        public PropertySyncStatus StopEntryOnShutdownSyncStatus { get; set; }

        public bool KeepWindowOnTop { get; set; }
        public bool KeepWindowOnTopBackup { get; set; }
        public PropertySyncStatus KeepWindowOnTopSyncStatus { get; set; }

        public bool RunAppOnStartup { get; set; }
        public bool RunAppOnStartupBackup { get; set; }
        public PropertySyncStatus RunAppOnStartupSyncStatus { get; set; }

        public bool ShowEventsInCalendar { get; set; }
        public bool ShowEventsInCalendarBackup { get; set; }
        public PropertySyncStatus ShowEventsInCalendarSyncStatus { get; set; }

        public UiMode Theme { get; set; }
        public UiMode ThemeBackup { get; set; }
        public PropertySyncStatus ThemeSyncStatus { get; set; }

        public CalendarZoomLevel CalendarZoomLevel { get; set; }
        public CalendarZoomLevel CalendarZoomLevelBackup { get; set; }
        public PropertySyncStatus CalendarZoomLevelSyncStatus { get; set; }

        public long? DefaultProjectId { get; set; }
        public long? DefaultProjectIdBackup { get; set; }
        public PropertySyncStatus DefaultProjectIdSyncStatus { get; set; }

        public long? DefaultTaskId { get; set; }
        public long? DefaultTaskIdBackup { get; set; }
        public PropertySyncStatus DefaultTaskIdSyncStatus { get; set; }

        public bool UseMiniTimer { get; set; }
        public bool UseMiniTimerBackup { get; set; }
        public PropertySyncStatus UseMiniTimerSyncStatus { get; set; }

        public bool AutotrackingEnabled { get; set; }
        public bool AutotrackingEnabledBackup { get; set; }
        public PropertySyncStatus AutotrackingEnabledSyncStatus { get; set; }

        public SnapTime CalendarSnapInitialLocation { get; set; }
        public SnapTime CalendarSnapInitialLocationBackup { get; set; }
        public PropertySyncStatus CalendarSnapInitialLocationSyncStatus { get; set; }

        public SnapTime CalendarSnapDuration { get; set; }
        public SnapTime CalendarSnapDurationBackup { get; set; }
        public PropertySyncStatus CalendarSnapDurationSyncStatus { get; set; }

        public StartShortcutMode StartShortcutMode { get; set; }
        public StartShortcutMode StartShortcutModeBackup { get; set; }
        public PropertySyncStatus StartShortcutModeSyncStatus { get; set; }

        public bool ProjectShortcutEnabled { get; set; }
        public bool ProjectShortcutEnabledBackup { get; set; }
        public PropertySyncStatus ProjectShortcutEnabledSyncStatus { get; set; }

        public bool TagsShortcutEnabled { get; set; }
        public bool TagsShortcutEnabledBackup { get; set; }
        public PropertySyncStatus TagsShortcutEnabledSyncStatus { get; set; }

        public bool SharingShortcutEnabled { get; set; }
        public bool SharingShortcutEnabledBackup { get; set; }
        public PropertySyncStatus SharingShortcutEnabledSyncStatus { get; set; }

        public TimeEntryDisplayMode TimeEntryDisplayMode { get; set; }
        public TimeEntryDisplayMode TimeEntryDisplayModeBackup { get; set; }
        public PropertySyncStatus TimeEntryDisplayModeSyncStatus { get; set; }

        public bool TimeEntryGhostSuggestionsEnabled { get; set; }
        public bool TimeEntryGhostSuggestionsEnabledBackup { get; set; }
        public PropertySyncStatus TimeEntryGhostSuggestionsEnabledSyncStatus { get; set; }

        public bool IsSummaryTotalViewVisible { get; set; }
        public bool IsSummaryTotalViewVisibleBackup { get; set; }
        public PropertySyncStatus IsSummaryTotalViewVisibleSyncStatus { get; set; }

        public SummaryTotalMode SummaryTotalMode { get; set; }
        public SummaryTotalMode SummaryTotalModeBackup { get; set; }
        public PropertySyncStatus SummaryTotalModeSyncStatus { get; set; }

        public bool ReminderEnabled { get; set; }
        public bool ReminderEnabledBackup { get; set; }
        public PropertySyncStatus ReminderEnabledSyncStatus { get; set; }

        public int ReminderIntervalInMinutes { get; set; }
        public int ReminderIntervalInMinutesBackup { get; set; }
        public PropertySyncStatus ReminderIntervalInMinutesSyncStatus { get; set; }

        public TimeOfDayPeriod ReminderPeriod { get; set; }
        public TimeOfDayPeriod ReminderPeriodBackup { get; set; }
        public PropertySyncStatus ReminderPeriodSyncStatus { get; set; }

        public WeekDaysCollection ReminderDays { get; set; }
        public WeekDaysCollection ReminderDaysBackup { get; set; }
        public PropertySyncStatus ReminderDaysSyncStatus { get; set; }

        public bool IdleDetectionEnabled { get; set; }
        public bool IdleDetectionEnabledBackup { get; set; }
        public PropertySyncStatus IdleDetectionEnabledSyncStatus { get; set; }

        public int IdleDetectionIntervalInMinutes { get; set; }
        public int IdleDetectionIntervalInMinutesBackup { get; set; }
        public PropertySyncStatus IdleDetectionIntervalInMinutesSyncStatus { get; set; }

        public HotKey StopContinueKeyboardShortcut { get; set; }
        public HotKey StopContinueKeyboardShortcutBackup { get; set; }
        public PropertySyncStatus StopContinueKeyboardShortcutSyncStatus { get; set; }

        public HotKey StopStartKeyboardShortcut { get; set; }
        public HotKey StopStartKeyboardShortcutBackup { get; set; }
        public PropertySyncStatus StopStartKeyboardShortcutSyncStatus { get; set; }

        public HotKey ShowHideWeldezaKeyboardShortcut { get; set; }
        public HotKey ShowHideWeldezaKeyboardShortcutBackup { get; set; }
        public PropertySyncStatus ShowHideWeldezaKeyboardShortcutSyncStatus { get; set; }

        public bool ActivityTimelineSyncEvents { get; set; }
        public bool ActivityTimelineSyncEventsBackup { get; set; }
        public PropertySyncStatus ActivityTimelineSyncEventsSyncStatus { get; set; }

        public ActivityTimelineGroupingMethod ActivityTimelineGroupingMethod { get; set; }
        public ActivityTimelineGroupingMethod ActivityTimelineGroupingMethodBackup { get; set; }
        public PropertySyncStatus ActivityTimelineGroupingMethodSyncStatus { get; set; }

        public ActivityTimelineGroupingInterval ActivityTimelineGroupingInterval { get; set; }
        public ActivityTimelineGroupingInterval ActivityTimelineGroupingIntervalBackup { get; set; }
        public PropertySyncStatus ActivityTimelineGroupingIntervalSyncStatus { get; set; }

        public bool PomodoroEnabled { get; set; }
        public bool PomodoroEnabledBackup { get; set; }
        public PropertySyncStatus PomodoroEnabledSyncStatus { get; set; }

        public int PomodoroFocusIntervalInMinutes { get; set; }
        public int PomodoroFocusIntervalInMinutesBackup { get; set; }
        public PropertySyncStatus PomodoroFocusIntervalInMinutesSyncStatus { get; set; }

        public int PomodoroBreakIntervalInMinutes { get; set; }
        public int PomodoroBreakIntervalInMinutesBackup { get; set; }
        public PropertySyncStatus PomodoroBreakIntervalInMinutesSyncStatus { get; set; }

        public bool PomodoroCountdownTimer { get; set; }
        public bool PomodoroCountdownTimerBackup { get; set; }
        public PropertySyncStatus PomodoroCountdownTimerSyncStatus { get; set; }

        public bool PomodoroTrackBreaksAsTimeEntries { get; set; }
        public bool PomodoroTrackBreaksAsTimeEntriesBackup { get; set; }
        public PropertySyncStatus PomodoroTrackBreaksAsTimeEntriesSyncStatus { get; set; }

        public bool PomodoroAutoStartFocus { get; set; }
        public bool PomodoroAutoStartFocusBackup { get; set; }
        public PropertySyncStatus PomodoroAutoStartFocusSyncStatus { get; set; }

        public bool PomodoroAutoStartBreak { get; set; }
        public bool PomodoroAutoStartBreakBackup { get; set; }
        public PropertySyncStatus PomodoroAutoStartBreakSyncStatus { get; set; }

        public bool PomodoroShowNotifications { get; set; }
        public bool PomodoroShowNotificationsBackup { get; set; }
        public PropertySyncStatus PomodoroShowNotificationsSyncStatus { get; set; }

        public string PomodoroFocusSound { get; set; }
        public string PomodoroFocusSoundBackup { get; set; }
        public PropertySyncStatus PomodoroFocusSoundSyncStatus { get; set; }

        public bool PomodoroGlobalSoundEnabled { get; set; }
        public bool PomodoroGlobalSoundEnabledBackup { get; set; }
        public PropertySyncStatus PomodoroGlobalSoundEnabledSyncStatus { get; set; }

        public bool IsGoalsViewExpanded { get; set; }
        public bool IsGoalsViewExpandedBackup { get; set; }
        public PropertySyncStatus IsGoalsViewExpandedSyncStatus { get; set; }

        public bool IsGoalsViewVisible { get; set; }
        public bool IsGoalsViewVisibleBackup { get; set; }
        public PropertySyncStatus IsGoalsViewVisibleSyncStatus { get; set; }

        public bool AutoTrackerDelayEnabled { get; set; }
        public bool AutoTrackerDelayEnabledBackup { get; set; }
        public PropertySyncStatus AutoTrackerDelayEnabledSyncStatus { get; set; }

        public TimeSpan AutoTrackerDelay { get; set; }
        public TimeSpan AutoTrackerDelayBackup { get; set; }
        public PropertySyncStatus AutoTrackerDelaySyncStatus { get; set; }

        public bool AutoTrackerStopOnNoRuleMatchEnabled { get; set; }
        public bool AutoTrackerStopOnNoRuleMatchEnabledBackup { get; set; }
        public PropertySyncStatus AutoTrackerStopOnNoRuleMatchEnabledSyncStatus { get; set; }

        public bool ShownNativeWeldeza20AwarenessNudge { get; set; }
        public bool ShownNativeWeldeza20AwarenessNudgeBackup { get; set; }
        public PropertySyncStatus ShownNativeWeldeza20AwarenessNudgeSyncStatus { get; set; }

        /// <summary>
        /// Has no value or backup, so it is never merged. It is only moved along with the other
        /// statuses and counted when the row status is decided.
        /// </summary>
        public PropertySyncStatus AutotrackingRulesSyncStatus { get; set; }

        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// A new row holding the default settings, with backups equal to the values.
        /// </summary>
        public static Preferences Default
        {
            get
            {
                var reminders = ReminderSettings.Default;
                var idleDetection = IdleDetectionSettings.Default;
                var activityTimeline = ActivityTimelineSettings.Default;
                var pomodoro = PomodoroSettings.Default;

                return new Preferences
                {
                    TimeOfDayFormat = TimeFormat.TwelveHoursFormat,
                    TimeOfDayFormatBackup = TimeFormat.TwelveHoursFormat,
                    DateFormat = DateFormat.Parse("MM/dd/yyyy", false),
                    DateFormatBackup = DateFormat.Parse("MM/dd/yyyy", false),
                    DurationFormat = DurationFormat.Improved,
                    DurationFormatBackup = DurationFormat.Improved,
                    CollapseTimeEntries = true,
                    CollapseTimeEntriesBackup = true,
                    RecordTimeline = false,
                    RecordTimelineBackup = false,
                    StopEntryOnShutdown = false,
                    StopEntryOnShutdownBackup = false,
                    KeepWindowOnTop = false,
                    KeepWindowOnTopBackup = false,
                    RunAppOnStartup = true,
                    RunAppOnStartupBackup = true,
                    ShowEventsInCalendar = false,
                    ShowEventsInCalendarBackup = false,
                    UseMiniTimer = false,
                    UseMiniTimerBackup = false,
                    AutotrackingEnabled = false,
                    AutotrackingEnabledBackup = false,
                    ProjectShortcutEnabled = true,
                    ProjectShortcutEnabledBackup = true,
                    TagsShortcutEnabled = true,
                    TagsShortcutEnabledBackup = true,
                    SharingShortcutEnabled = true,
                    SharingShortcutEnabledBackup = true,
                    TimeEntryGhostSuggestionsEnabled = true,
                    TimeEntryGhostSuggestionsEnabledBackup = true,
                    IsSummaryTotalViewVisible = true,
                    IsSummaryTotalViewVisibleBackup = true,
                    ReminderEnabled = reminders.Enabled,
                    ReminderEnabledBackup = reminders.Enabled,
                    ReminderIntervalInMinutes = reminders.Interval,
                    ReminderIntervalInMinutesBackup = reminders.Interval,
                    ReminderPeriod = reminders.Period,
                    ReminderPeriodBackup = reminders.Period,
                    ReminderDays = reminders.Days,
                    ReminderDaysBackup = reminders.Days,
                    IdleDetectionEnabled = idleDetection.Enabled,
                    IdleDetectionEnabledBackup = idleDetection.Enabled,
                    IdleDetectionIntervalInMinutes = idleDetection.Interval,
                    IdleDetectionIntervalInMinutesBackup = idleDetection.Interval,
                    StopContinueKeyboardShortcut = HotKey.None,
                    StopContinueKeyboardShortcutBackup = HotKey.None,
                    StopStartKeyboardShortcut = HotKey.None,
                    StopStartKeyboardShortcutBackup = HotKey.None,
                    ShowHideWeldezaKeyboardShortcut = HotKey.None,
                    ShowHideWeldezaKeyboardShortcutBackup = HotKey.None,
                    ActivityTimelineSyncEvents = activityTimeline.SyncEvents,
                    ActivityTimelineSyncEventsBackup = activityTimeline.SyncEvents,
                    ActivityTimelineGroupingMethod = activityTimeline.GroupingMethod,
                    ActivityTimelineGroupingMethodBackup = activityTimeline.GroupingMethod,
                    ActivityTimelineGroupingInterval = activityTimeline.GroupingInterval,
                    ActivityTimelineGroupingIntervalBackup = activityTimeline.GroupingInterval,
                    PomodoroEnabled = pomodoro.IsEnabled,
                    PomodoroEnabledBackup = pomodoro.IsEnabled,
                    PomodoroFocusIntervalInMinutes = pomodoro.FocusIntervalInMinutes,
                    PomodoroFocusIntervalInMinutesBackup = pomodoro.FocusIntervalInMinutes,
                    PomodoroBreakIntervalInMinutes = pomodoro.BreakIntervalInMinutes,
                    PomodoroBreakIntervalInMinutesBackup = pomodoro.BreakIntervalInMinutes,
                    PomodoroCountdownTimer = pomodoro.CountdownTimer,
                    PomodoroCountdownTimerBackup = pomodoro.CountdownTimer,
                    PomodoroTrackBreaksAsTimeEntries = pomodoro.TrackBreaksAsTimeEntries,
                    PomodoroTrackBreaksAsTimeEntriesBackup = pomodoro.TrackBreaksAsTimeEntries,
                    PomodoroAutoStartFocus = pomodoro.AutoStartFocus,
                    PomodoroAutoStartFocusBackup = pomodoro.AutoStartFocus,
                    PomodoroAutoStartBreak = pomodoro.AutoStartBreak,
                    PomodoroAutoStartBreakBackup = pomodoro.AutoStartBreak,
                    PomodoroShowNotifications = pomodoro.ShowNotifications,
                    PomodoroShowNotificationsBackup = pomodoro.ShowNotifications,
                    PomodoroFocusSound = pomodoro.FocusSoundName,
                    PomodoroFocusSoundBackup = pomodoro.FocusSoundName,
                    PomodoroGlobalSoundEnabled = pomodoro.SoundsEnabled,
                    PomodoroGlobalSoundEnabledBackup = pomodoro.SoundsEnabled,
                    IsGoalsViewExpanded = true,
                    IsGoalsViewExpandedBackup = true,
                    IsGoalsViewVisible = true,
                    IsGoalsViewVisibleBackup = true,
                    AutoTrackerDelayEnabled = false,
                    AutoTrackerDelayEnabledBackup = false,
                    AutoTrackerDelay = TimeSpan.Zero,
                    AutoTrackerDelayBackup = TimeSpan.Zero,
                    AutoTrackerStopOnNoRuleMatchEnabled = false,
                    AutoTrackerStopOnNoRuleMatchEnabledBackup = false,
                    ShownNativeWeldeza20AwarenessNudge = false,
                    ShownNativeWeldeza20AwarenessNudgeBackup = false
                };
            }
        }

        /// <summary>
        /// Built once per type. XBackup properties are excluded because no XBackupBackup exists,
        /// and the statuses are excluded because no XSyncStatusBackup exists.
        /// </summary>
        private static readonly PropertyInfo[] settings = typeof(Preferences).GetProperties()
            .Where(p => typeof(Preferences).GetProperty(p.Name + "Backup")?.PropertyType == p.PropertyType
                && typeof(Preferences).GetProperty(p.Name + "SyncStatus")?.PropertyType == typeof(PropertySyncStatus))
            .ToArray();

        /// <summary>
        /// One status per setting, plus the autotracking rules status.
        /// </summary>
        private static readonly PropertyInfo[] statuses = settings
            .Select(p => typeof(Preferences).GetProperty(p.Name + "SyncStatus"))
            .Append(typeof(Preferences).GetProperty(nameof(AutotrackingRulesSyncStatus)))
            .ToArray();

        /// <summary>
        /// Only SyncNeeded statuses move to Syncing. A setting marked SyncNeeded after this call
        /// stays SyncNeeded through UpdateSucceeded, which moves only Syncing ones.
        /// </summary>
        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;
            changePropertiesSyncStatus(PropertySyncStatus.SyncNeeded, PropertySyncStatus.Syncing);
        }

        /// <summary>
        /// Syncing statuses return to SyncNeeded, so the next push sends them again.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
            changePropertiesSyncStatus(PropertySyncStatus.Syncing, PropertySyncStatus.SyncNeeded);
        }

        /// <summary>
        /// A row already marked SyncNeeded again keeps that status; any other row becomes InSync.
        /// </summary>
        public void UpdateSucceeded()
        {
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            changePropertiesSyncStatus(PropertySyncStatus.Syncing, PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Merges each server setting with the local one by its backup: a setting changed only on
        /// one side takes that side, one changed on both takes the server. The default project and
        /// task come as server ids; one missing locally counts as none.
        /// </summary>
        public void SaveSyncResult(INetworkingPreferences entity, SyncTransientEntitiesCache syncCache)
        {
            // Read before the merge. The row stays SyncNeeded only if it was SyncNeeded already
            // and some status, including the autotracking rules status, is still SyncNeeded after
            // merging. Otherwise the row becomes InSync.
            var wasEditedDuringSync = SyncStatus == SyncStatus.SyncNeeded;

            foreach (var setting in settings)
            {
                var serverValue = serverValueOf(setting.Name, entity, syncCache, out var serverHasIt);
                // Settings the server model does not carry keep their local value and status.
                if (serverHasIt)
                    merge(setting, serverValue);
            }

            LastSyncErrorMessage = null;
            SyncStatus = wasEditedDuringSync && statuses.Any(s => (PropertySyncStatus)s.GetValue(this) == PropertySyncStatus.SyncNeeded)
                ? SyncStatus.SyncNeeded
                : SyncStatus.InSync;
        }

        /// <summary>
        /// Looks up the server value by the setting's name. A renamed property on either side stops
        /// that setting from merging. The value must have the same type as the local setting,
        /// because boxed values of different types are never equal (an int 5 is not a long 5).
        /// </summary>
        private static object serverValueOf(string name, INetworkingPreferences entity, SyncTransientEntitiesCache syncCache, out bool serverHasIt)
        {
            serverHasIt = true;
            switch (name)
            {
                case nameof(AutoTrackerDelay):
                    // The server sends seconds: 90 becomes 00:01:30.
                    return TimeSpan.FromSeconds(entity.AutoTrackerDelayInSeconds);
                case nameof(DefaultProjectId):
                    // No default project/task on the server gives null, meaning none locally.
                    return localIdOrNull(entity.DefaultProjectTask?.ProjectId, syncCache.GetProjectLocalId);
                case nameof(DefaultTaskId):
                    return localIdOrNull(entity.DefaultProjectTask?.TaskId, syncCache.GetTaskLocalId);
            }

            // GetProperty on an interface finds only members declared on INetworkingPreferences
            // itself, not those of interfaces it extends.
            var property = typeof(INetworkingPreferences).GetProperty(name);
            serverHasIt = property != null;
            return property?.GetValue(entity);
        }

        /// <summary>
        /// A server id with no local entity gives null rather than failing the whole save.
        /// </summary>
        private static long? localIdOrNull(long? serverId, Func<long, long> getLocalId)
        {
            try
            {
                return serverId.HasValue ? getLocalId(serverId.Value) : null;
            }
            catch (LocalEntityMissingDuringSyncException)
            {
                return null;
            }
        }

        /// <summary>
        /// Three-way merge against the last agreed value. The server value is taken unless only the
        /// local side changed. Example: backup 15, local 30 (SyncNeeded), server 15 keeps 30 and
        /// stays SyncNeeded; server 45 gives 45 and InSync, so the local 30 is dropped.
        /// </summary>
        private void merge(PropertyInfo setting, object serverValue)
        {
            var status = typeof(Preferences).GetProperty(setting.Name + "SyncStatus");
            var backup = typeof(Preferences).GetProperty(setting.Name + "Backup");

            var local = setting.GetValue(this);
            // An InSync setting has no pending edit, so its current value counts as agreed and the
            // backup is not read.
            var original = (PropertySyncStatus)status.GetValue(this) == PropertySyncStatus.InSync
                ? local
                : backup.GetValue(this);
            // Uses each type's own Equals and handles null. A type without value equality compares
            // by reference, so its local edits only survive when the server returns the same
            // instance.
            var value = Equals(local, original) || !Equals(serverValue, original) ? serverValue : local;

            setting.SetValue(this, value);
            // A result that differs from the server's value is a kept local edit, so it stays
            // SyncNeeded and is pushed again.
            status.SetValue(this, Equals(serverValue, value) ? PropertySyncStatus.InSync : PropertySyncStatus.SyncNeeded);
        }

        private void changePropertiesSyncStatus(PropertySyncStatus fromStatus, PropertySyncStatus toStatus)
        {
            // Covers the autotracking rules status too.
            foreach (var status in statuses.Where(s => (PropertySyncStatus)s.GetValue(this) == fromStatus))
                status.SetValue(this, toStatus);
        }
    }
}
