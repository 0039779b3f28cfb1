/*
 * Enumerations that tag analytics events with a category: how a user signed in, and why login,
 * signup or local validation failed. Others record where a time entry was changed, stopped or
 * deleted, which calendar or keyboard action ran, which external link was opened and which
 * settings group changed. UpdateTimeEntryEvent carries TimeEntryChangeOrigin,
 * TimeEntryChangeElement and TimeEntryMode as fields. Every member takes an implicit value
 * counting up from 0 in declaration order, so inserting or reordering members changes the numbers
 * of all later ones.
 */
namespace Weldeza.Core.Analytics;

public enum AuthenticationMethod
{
    EmailAndPassword,
    Google,
    Apple,
    SSO,
}

public enum AuthLocalValidationFailedEventType
{
    LoginEmail,
    LoginPassword,
    SignupEmail,
    SignupPassword,
    TermsOfServiceAcceptance,
}

public enum AuthenticationFailedEventType
{
    MalformedResponse,
    InvalidState,
}

public enum LoginErrorSource
{
    InvalidEmailOrPassword,
    GoogleLoginError,
    Offline,
    ServerError,
    MissingApiToken,
    Other,
}

/// <summary>
/// Login and signup each have a plain and a Google variant; Apple and SSO from AuthenticationMethod
/// have no member here.
/// </summary>
public enum LoginSignupAuthenticationMethod
{
    Login,
    LoginGoogle,
    SignUp,
    SignUpWithGoogle
}

public enum SignUpErrorSource
{
    EmailIsAlreadyUsed,
    Offline,
    ServerError,
    Other,
}

public enum AuthenticationMethodType
{
    FixedToken,
    SharedAuthentication,
}

public enum LogoutSource
{
    Preferences,
    TokenReset,
    CogwheelMenu,
    NoWorkspaceView,
    WelcomeWindow,
}

/// <summary>
/// F5Shortcut and CtrlRShortcut are separate origins, matching the separate SyncF5 and SyncCtrlR
/// members of KeyboardShortcut.
/// </summary>
public enum ManualForceSyncOrigin
{
    Menu,
    F5Shortcut,
    CtrlRShortcut,
    LogoutConfirmation,
}

/// <summary>
/// Unspecified comes first, so it is value 0 and the default for an unset field of this type.
/// </summary>
public enum TimeEntryChangeElement
{
    Unspecified,
    Description,
    Project,
    Tag,
    IsBillable,
    Duration,
    StartTime,
    StopTime,
    DescriptionDropdown,
    Context,
    Sharing,
}

/// <summary>
/// Each single-entry reason from Save to Delete has a Group-prefixed counterpart in the same order.
/// </summary>
public enum EditViewCloseReason
{
    Save,
    SaveWithoutChange,
    Close,
    Delete,
    GroupSave,
    GroupSaveWithoutChange,
    GroupClose,
    GroupDelete,
}

public enum TimeEntryChangeOrigin
{
    Timer,
    SingleTimeEntryEditor,
    TimeEntryGroupEditor,
    IdleNotification,
    KeyboardShortcut,
    Calendar,
    TimeEntryStartStopDurationEditor,
    Pomodoro,
    Autotracking,
    SplitView,
}

/// <summary>
/// The edit view, list context menu and keyboard shortcut origins come in Single and Group pairs;
/// calendar and timer menu deletes have one member each.
/// </summary>
public enum TimeEntryDeleteOrigin
{
    EditViewSingle,
    EditViewGroup,
    ListContextMenuSingle,
    ListContextMenuGroup,
    KeyboardShortcutSingle,
    KeyboardShortcutGroup,
    CalendarContext,
    TimerMenu,
}

public enum TimeEntryStopOrigin
{
    Manual,
    Deeplink,
    EditView,
    CalendarContextualMenu,
    Keyboard,
    CogwheelMenu,
    SystemShutdown,
    TimerStopButton,
    MiniTimerStopButton,
    TimeEntryStartStopDurationEditor,
    Pomodoro,
    CommandLine,
    TaskbarButton,
    JumpList,
    Autotracking,
}

public enum CalendarContextualMenuActionType
{
    Discard,
    Edit,
    Save,
    Delete,
    CopyAsTimeEntry,
    StartFromCalendarEvent,
    Continue,
    Stop,
    Dismiss,
}

public enum CalendarChangeEvent
{
    Duration,
    StartTime,
}

public enum CalendarTimeEntryCreatedType
{
    CopyFromCalendarEvent,
    StartFromCalendarEvent,
    LongPress
}

public enum TimeEntryMode
{
    Running,
    Stopped,
}

public enum KeyboardShortcut
{
    StartTimeEntry,
    ContinueTimeEntry,
    StopTimeEntry,
    SyncF5,
    SyncCtrlR,
    OpenPreferences,
    SwitchTimeEntryCreationMode,
    Quit,
}

public enum ExternalLinkElement
{
    PreferencesAccount,
    TotalsHeaderExploreOnWebApp,
    TotalsHeaderMenuReports,
    CogwheelMenuReports,
    CogwheelAppsMenuWebapp,
    CogwheelAppsMenuPlan,
    CogwheelAppsMenuMobile,
    ProjectsDropdownManageProjects,
    GoalReports,
    SetupAssistantShowReports,
    SetupAssistantManageProjects
}

public enum SettingsGroup
{
    UiMode,
    Proxy,
    Reminder,
    StartTimeChangeAction,
    TimeEntryStartStopInputMode,
    IdleDetection,
    StopEntryOnShutdown,
    KeepWindowOnTop,
    RunAppOnStartup,
    StopContinueGlobalHotKey,
    StopStartGlobalHotKey,
    ShowHideGlobalHotKey,
    DefaultProject,
    AutotrackingRules,
    Pomodoro,
    StartShortcutMode,
    ProjectShortcutEnabled,
    TagsShortcutEnabled,
    SharingShortcutEnabled,
    TimelineRecording,
    SnapInitialLocation,
    SnapDuration,
    TimeEntryDisplayMode,
    TimeEntrySuggestions,
    ShowSummaryTotal,
    InstallUpdatesAutomatically,
    IsGoalsViewVisible,
    MiniTimer,
}
