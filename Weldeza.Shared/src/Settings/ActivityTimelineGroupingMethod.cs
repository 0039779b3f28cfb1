/*
 * Says whether activity timeline groups use fixed or dynamic intervals.
 */
namespace Weldeza.Shared.Models.Settings
{
    public enum ActivityTimelineGroupingMethod
    {
        Fixed,
        Dynamic
    }
}
