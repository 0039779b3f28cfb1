/*
 * Lists the keys for the app's stored values, from sync bookmarks and auth tokens through proxy,
 * reminder, idle, pomodoro, window, shortcut, memory and setup assistant settings. The enum holds
 * no logic, and its members serve only as names for those values.
 */
namespace Weldeza.Shared.Models;

/// <summary>
/// Members have no explicit values, so each number is its position: None is 0 and
/// PushRequestIdentifier is 1. Inserting a member before LastAccountSync shifts every later number
/// by one, so add new keys at the end if these numbers are ever persisted.
/// </summary>
public enum AppDataKey
{
    /// <summary>
    /// None takes 0, which is the default of an unset AppDataKey field, so an uninitialised key
    /// reads as None and not as a real setting.
    /// </summary>
    None,
    PushRequestIdentifier,
    TimeEntrySince,
    IsInitialSyncCompleted,
    UserApiToken,
    OutdatedApi,
    OutdatedClient,
    UnauthorizedApiToken,
    AccessToken,
    RefreshToken,
    IsNewUser,
    ProxyMethod,
    ProxyHost,
    ProxyPort,
    ProxyUserName,
    ProxyPassword,
    IgnoreSSL,
    ReminderSettingsEnabled,
    ReminderSettingsInterval,
    ReminderSettingsPeriod,
    ReminderSettingsDays,
    IdleDetectionSettingsEnabled,
    IdleDetectionSettingsInterval,
    StopEntryOnShutdownEnabled,
    KeepWindowOnTop,
    LastOpenedTabIndex,
    ShowEventsInCalendar,
    TimelineEventsSince,
    DesktopId,
    ModifyOnStartTimeChange,
    TimeEntryStartStopInputMode,
    LastEmailUsed,
    TotalLoginCount,
    CurrentUserLoginCount,
    MiniTimerPosition,
    MainWindowState,
    PreferencesWindowState,
    IdleNotificationWindowState,
    UiMode,
    StopContinueKeyboardKey,
    StopContinueKeyModifier,
    StopStartKeyboardKey,
    StopStartKeyModifier,
    ShowHideKeyboardKey,
    ShowHideKeyModifier,
    CalendarZoomLevel,
    DefaultProjectId,
    DefaultTaskId,
    UseMiniTimer,
    AutotrackingEnabled,
    PomodoroEnabled,
    PomodoroTimerInterval,
    PomodoroBreakInterval,
    PomodoroCountdownTimer,
    PomodoroTrackBreaksAsTimeEntries,
    PomodoroAutoStartFocus,
    PomodoroAutoStartBreak,
    PomodoroShowNotifications,
    PomodoroSoundsEnabled,
    PomodoroFocusSoundName,
    ShowPomodoroAutotrackingDisclaimer,
    LastNewsCheck,
    SeenNews,
    SnapInitialLocation,
    SnapDuration,
    UptimeDuration,
    StartShortcutMode,
    ProjectShortcutEnabled,
    TagsShortcutEnabled,
    SyncActivityTimelineEvents,
    ActivityTimelineGroupingMethod,
    ActivityTimelineGroupingInterval,
    IsMainWindowVisible,
    IsSummaryTotalViewVisible,
    TimeEntryDisplayMode,
    TimeEntrySuggestionsEnabled,
    SummaryTotalMode,
    AppsMenuHasBeenVisited,
    AverageMemoryUsage,
    PeakMemoryUsage,
    MemoryUsageCount,
    InstallUpdatesAutomatically,
    UsersWhoCompletedOnboarding,
    TimeTrackingIntent,
    SetupItemsStateStorage,
    IsSetupAssistantActive,
    /// <summary>
    /// Server time of the last pull; the next pull asks for what changed since then.
    /// </summary>
    LastAccountSync
}
