/*
 * Immutable notification describing a Pomodoro session's type, state and duration, plus the time
 * entry to continue afterwards.
 */
using System;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Pomodoro;

namespace Weldeza.Core.Services;

public record PomodoroNotificationMessage(
    PomodoroSessionType SessionType, PomodoroSessionState State, TimeSpan Duration,
    ContinuePomodoroTimeEntryDto TimeEntryToContinue
)
{
    /// <summary>
    /// Builds a message whose state is always Stopped, whatever the caller's session was.
    /// </summary>
    public static PomodoroNotificationMessage SessionEnded(PomodoroSessionType sessionType, TimeSpan duration,
        ContinuePomodoroTimeEntryDto timeEntryToContinue)
        => new(sessionType, PomodoroSessionState.Stopped, duration, timeEntryToContinue);
}
