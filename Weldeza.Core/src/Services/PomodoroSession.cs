/*
 * Immutable Pomodoro session snapshot: finish deadline, type, state and its time entry.
 */
using System;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Pomodoro;

namespace Weldeza.Core.Services;

public record PomodoroSession(
    DateTimeOffset ShouldFinishAt, PomodoroSessionType Type, PomodoroSessionState State, TimeEntry TimeEntry
);
