/*
 * Says whether a goal aims above or below its TargetSeconds, with fixed values 0 and 1.
 */
namespace Weldeza.Shared.Models.Goals;

public enum GoalComparison
{
    MoreThan = 0,
    LessThan = 1
}
