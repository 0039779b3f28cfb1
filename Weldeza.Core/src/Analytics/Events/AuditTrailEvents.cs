/*
 * Enums naming app screens, command-line requests (version or help) and kinds of login error,
 * including a locked-account case and third-party login failure.
 */
namespace Weldeza.Core.Analytics.Events;

public enum AppScreen
{
    Login,
    Signup,
    TimeEntryList,
    Calendar,
    Preferences,
    CreateProject,
    EditTimeEntry,
    NoWorkspace,
    TokenReset,
    SplitTimeEntry,
    Pomodoro,
    EditGoal,
}

public enum CommandLineInterfaceEventType
{
    VersionRequest,
    HelpRequest,
}

public enum LoginErrorType
{
    Unauthorized,
    UnauthorizedLocked,
    InvalidEmail,
    InvalidPassword,
    ThirdPartyLoginFailed,
    Unknown,
}
