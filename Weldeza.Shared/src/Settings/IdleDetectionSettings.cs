/*
 * Idle-detection preference; Default is disabled with an interval of 10.
 */
namespace Weldeza.Shared.Models.Settings;

public record IdleDetectionSettings(bool Enabled, int Interval)
{
    public static IdleDetectionSettings Default => new IdleDetectionSettings(false, 10);
}
