/*
 * Fixed disclaimer dialog about pomodoro with autotracking and idle detection. It has a title, a
 * message and only an OK primary button, with no close or secondary button.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;

public record PomodoroAutotrackingAndIdleDisclaimerDialogViewModel()
    : SimpleDialogViewModel(
        Resources.PomodoroAutotrackingAndIdleDisclaimerTitle, 
        Resources.PomodoroAutotrackingAndIdleDisclaimerMessage,
        Resources.Ok,
        null,
        null);
