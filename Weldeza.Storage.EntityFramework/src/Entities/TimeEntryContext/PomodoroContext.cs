/*
 * Time entry context subtype that records the Pomodoro session type for its time entry.
 */
using Weldeza.Shared.Models.Pomodoro;

namespace Weldeza.Storage.EntityFramework.Entities.TimeEntryContext
{
    internal class PomodoroContext : TimeEntryContext
    {
        public PomodoroSessionType PomodoroSessionType { get; set; }
    }
}
