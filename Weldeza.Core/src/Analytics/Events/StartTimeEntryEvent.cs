using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// What kind of entry was started and from where.
/// </summary>
public sealed record StartTimeEntryEvent(
    TimeEntryStartOrigin Origin,
    bool HasProject,
    bool HasTask,
    int TagsCount,
    bool IsBillable,
    bool IsRunning) : IAnalyticsEvent
{
    /// <summary>
    /// A null tag list counts as zero tags.
    /// </summary>
    public static StartTimeEntryEvent From(TimeEntryStartOrigin origin, TimeEntry timeEntry)
        => new StartTimeEntryEvent(
            origin,
            timeEntry.ProjectId.HasValue,
            timeEntry.TaskId.HasValue,
            timeEntry.TagsIds?.Count ?? 0,
            timeEntry.IsBillable,
            timeEntry.IsRunning);
}
