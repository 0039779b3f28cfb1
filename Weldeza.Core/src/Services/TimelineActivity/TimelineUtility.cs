using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Utils.HierarchicalClustering;

namespace Weldeza.Core.Services.TimelineActivity;

/// <summary>
/// Interval arithmetic for the dynamic timeline grouping. Interval names are used as dictionary
/// keys there, so every interval gets a unique name: the group name followed by its index.
/// </summary>
internal static class TimelineUtility
{
    /// <summary>
    /// Covers the span of the day's activity with the given time entry intervals and, between and
    /// around them, timeline intervals, in start order.
    /// </summary>
    public static List<ActivityInterval> SplitDayIntoIntervals(
        TimelineCluster day,
        List<ActivityInterval> timeEntryIntervals,
        string name)
    {
        var result = new List<ActivityInterval>(timeEntryIntervals);
        if (day.Events.Count == 0)
            return result.OrderBy(interval => interval.StartTime).ToList();

        var gapStart = day.StartTime;
        var index = 0;
        foreach (var timeEntry in timeEntryIntervals.OrderBy(interval => interval.StartTime))
        {
            var gapEnd = timeEntry.StartTime < day.EndTime ? timeEntry.StartTime : day.EndTime;
            if (gapEnd > gapStart)
                result.Add(namedInterval(gapStart, gapEnd, name, index++));

            if (timeEntry.EndTime > gapStart)
                gapStart = timeEntry.EndTime;
        }

        if (day.EndTime > gapStart)
            result.Add(namedInterval(gapStart, day.EndTime, name, index));

        return result.OrderBy(interval => interval.StartTime).ToList();
    }

    /// <summary>
    /// The interval that holds the whole cluster, or null when the cluster reaches into more than
    /// one interval (or into none).
    /// </summary>
    public static ActivityInterval GetIntersectingInterval(List<ActivityInterval> intervals, TimelineCluster cluster)
        => intervals.FirstOrDefault(interval =>
            cluster.StartTime >= interval.StartTime && cluster.EndTime <= interval.EndTime);

    /// <summary>
    /// Cuts a cluster at interval bounds: one piece per interval it overlaps, holding its events
    /// trimmed to that interval.
    /// </summary>
    public static IEnumerable<NamedTimelineCluster> BreakOverlappingEventsIntoIntervalBound(
        List<ActivityInterval> intervals,
        TimelineCluster cluster)
    {
        foreach (var interval in intervals.OrderBy(interval => interval.StartTime))
        {
            var events = cluster.Events
                .Where(e => e.EndTime > interval.StartTime && e.StartTime < interval.EndTime)
                .Select(e => e with
                {
                    StartTime = e.StartTime > interval.StartTime ? e.StartTime : interval.StartTime,
                    EndTime = e.EndTime < interval.EndTime ? e.EndTime : interval.EndTime
                })
                .ToList();

            if (events.Count == 0)
                continue;

            var start = events.Min(e => e.StartTime);
            var end = events.Max(e => e.EndTime);
            yield return new NamedTimelineCluster
            {
                Name = interval.Name,
                StartTime = start,
                EndTime = end,
                Events = events,
                Duration = events.Aggregate(TimeSpan.Zero, (sum, e) => sum + e.Duration),
                RealDuration = end - start,
                FileDurations = events
                    .GroupBy(e => e.Filename ?? "")
                    .ToDictionary(group => group.Key, group => group.Aggregate(TimeSpan.Zero, (sum, e) => sum + e.Duration))
            };
        }
    }

    /// <summary>
    /// Merges overlapping and touching intervals and names the results.
    /// </summary>
    public static List<ActivityInterval> MergeIntervals(List<ActivityInterval> intervals, string name)
    {
        var merged = new List<ActivityInterval>();
        foreach (var interval in intervals.OrderBy(interval => interval.StartTime))
        {
            var last = merged.LastOrDefault();
            if (last != null && interval.StartTime <= last.EndTime)
            {
                if (interval.EndTime > last.EndTime)
                    last.EndTime = interval.EndTime;
                continue;
            }

            merged.Add(namedInterval(interval.StartTime, interval.EndTime, name, merged.Count));
        }

        return merged;
    }

    private static ActivityInterval namedInterval(DateTimeOffset start, DateTimeOffset end, string name, int index)
        => new ActivityInterval { StartTime = start, EndTime = end, Name = $"{name}{index}" };
}
