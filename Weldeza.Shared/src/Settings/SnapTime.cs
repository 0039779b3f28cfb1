/*
 * Snapping step: no snapping, or one, five or fifteen minutes.
 */
namespace Weldeza.Shared.Models.Settings;

public enum SnapTime
{
    NoSnapping,
    OneMinute,
    FiveMinutes,
    FifteenMinutes
}
