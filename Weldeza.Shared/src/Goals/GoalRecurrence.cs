/*
 * How often a goal repeats: daily, on workdays only, or weekly, numbered 0 to 2.
 */
namespace Weldeza.Shared.Models.Goals;

public enum GoalRecurrence
{
    Daily = 0,
    DailyWorkdays = 1,
    Weekly = 2
}
