/*
 * Whether a Pomodoro session is running or stopped.
 */
namespace Weldeza.Core.Services
{
    public enum PomodoroSessionState
    {
        Running,
        Stopped
    }
}
