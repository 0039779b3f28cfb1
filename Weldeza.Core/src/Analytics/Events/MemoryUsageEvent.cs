/*
 * Analytics event carrying average and peak memory in megabytes plus counts of each entity kind.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// Entity counts are strings, while both memory figures are whole-megabyte integers.
/// </summary>
public sealed record MemoryUsageEvent(
    int AverageUsageInMB,
    int PeakUsageInMB,
    string TimeEntriesCount,
    string ProjectsCount,
    string TasksCount,
    string ClientsCount,
    string TagsCount) : IAnalyticsEvent
{
}
