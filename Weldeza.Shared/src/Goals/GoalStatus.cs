/*
 * Progress states of a goal, explicitly numbered from KeepGoing at 0 to Failed at 4.
 */
namespace Weldeza.Shared.Models.Goals;

public enum GoalStatus
{
    KeepGoing = 0,
    OnAStreak = 1,
    OnTrack = 2,
    Reached = 3,
    Failed = 4
}
