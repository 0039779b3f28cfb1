namespace Weldeza.Shared.Models.TimelineActivity
{
    /// <summary>
    /// Whether a cluster groups timeline events or stands for a time entry.
    /// </summary>
    public enum TimelineEventsDynamicClusterType
    {
        Timeline,
        TimeEntry
    }
}
