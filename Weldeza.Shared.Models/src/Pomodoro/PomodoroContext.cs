/*
 * Time entry context recording which Pomodoro session type an entry belongs to.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.Interfaces;

namespace Weldeza.Shared.Models.Pomodoro
{
    public record PomodoroContext(PomodoroSessionType PomodoroSessionType) : ITimeEntryContext;
}
