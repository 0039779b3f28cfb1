using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Pomodoro;

namespace Weldeza.Core.Services;

public static class PomodoroTimeEntryExtensions
{
    /// <summary>
    /// A null entry, or one without a pomodoro context, counts as a focus session.
    /// </summary>
    public static PomodoroSessionType SessionType(this TimeEntry timeEntry)
        => timeEntry?.PomodoroContext == null ? PomodoroSessionType.Focus : timeEntry.PomodoroContext.PomodoroSessionType;
}
