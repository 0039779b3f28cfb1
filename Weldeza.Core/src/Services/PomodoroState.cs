/*
 * Pomodoro phases: focus and break, each with an idle variant.
 */
namespace Weldeza.Core.Services
{
    public enum PomodoroState
    {
        FocusIdle,
        Focus,
        BreakIdle,
        Break
    }
}
