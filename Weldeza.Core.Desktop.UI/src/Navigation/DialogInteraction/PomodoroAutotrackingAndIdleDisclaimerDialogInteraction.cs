/*
 * Interaction with no input that hands its handler a fresh disclaimer dialog model on each
 * request.
 */
using System.Reactive;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;

public class PomodoroAutotrackingAndIdleDisclaimerDialogInteraction()
    : ViewModelInteraction<PomodoroAutotrackingAndIdleDisclaimerDialogViewModel, Unit, bool?>(_ => new());
