/*
 * The kind of pomodoro session: Focus is 0 and Break follows as 1.
 */
namespace Weldeza.Shared.Models.Pomodoro
{
    public enum PomodoroSessionType
    {
        Focus = 0,
        Break
    }
}
