/*
 * Splits timeline events into fixed buckets of 15, 30 or 60 minutes for one selected day. Each
 * event near that day is first cut at every bucket boundary. The pieces that start on that day are
 * then grouped by their truncated start, giving one cluster per occupied bucket. The distribution
 * chosen from the interval setting supplies both the truncation and the bucket length, so the two
 * must agree for the pieces to line up with the group keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.TimelineActivity;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using System.Collections.Immutable;

namespace Weldeza.Core.Services.TimelineActivity;

public static class TimelineFixedGroupingProcessor
{
    public static List<TimelineEventsCluster> ProcessTimelineClustering(
        DateTimeOffset selectedDate,
        List<TimelineEvent> timelineData,
        ActivityTimelineGroupingInterval interval)
    {
        var distribution = getDistribution(interval);

        // Events are sliced before the date filter below, so an event that crosses into the
        // selected day still contributes the pieces that fall on that day.
        var slicedEvents = slicedByPeriodThresholds(timelineData.Where(td => td.StartTime.IsWithinTolerance(selectedDate, TimeSpan.FromDays(1))), distribution);

        // Each slice lies inside one bucket, so grouping by its truncated start gathers that
        // bucket's slices. Duration sums the actual activity while RealDuration is the full
        // period, for example 10 active minutes in a 15-minute bucket.
        var chunkedClusters = slicedEvents
                               .Where(td => td.StartTime.Date == selectedDate)
                               .GroupBy(@event => distribution.Truncate(@event.StartTime),
                                   (chunkStartTimestamp, events) => new TimelineEventsCluster(
                                       chunkStartTimestamp, // StartTime
                                       chunkStartTimestamp.Add(distribution.Period), // EndTime
                                       events.Sum(e => e.Duration), // Duration
                                       distribution.Period, // RealDuration
                                       events.ToImmutableList(), // Events
                                       chunkStartTimestamp.Date, // SelectedDate
                                       ActivityTimelineGroupingMethod.Fixed,
                                       TimelineEventsDynamicClusterType.Timeline))
                               .ToList();

        return chunkedClusters;
    }

    private static IEnumerable<TimelineEvent> slicedByPeriodThresholds(IEnumerable<TimelineEvent> timelineEvents, ITimelineDistribution distribution)
    {
        foreach (var timelineEvent in timelineEvents)
        {
            var iterator = distribution.Truncate(timelineEvent.StartTime);
            // For example, with a 15-minute period an event from 10:05 to 10:40 yields
            // 10:05–10:15, 10:15–10:30 and 10:30–10:40, and the loop stops at 10:45. An end
            // exactly on a boundary also yields a zero-length slice starting there.
            while (iterator <= timelineEvent.EndTime)
            {
                yield return new TimelineEvent(
                    timelineEvent.StartTime.Max(iterator),
                    timelineEvent.EndTime.Min(iterator + distribution.Period),
                    timelineEvent.Filename,
                    timelineEvent.Title, timelineEvent.Idle);
                iterator += distribution.Period;
            }
        }
    }

    /// <summary>
    /// Unrecognised interval values fall back to 15-minute buckets.
    /// </summary>
    private static ITimelineDistribution getDistribution(ActivityTimelineGroupingInterval interval)
        => interval switch
        {
            ActivityTimelineGroupingInterval.FifteenMinutes => new Timeline15MinDistribution(),
            ActivityTimelineGroupingInterval.ThirtyMinutes => new Timeline30MinDistribution(),
            ActivityTimelineGroupingInterval.SixtyMinutes => new Timeline60MinDistribution(),
            _ => new Timeline15MinDistribution()
        };
}

public class Timeline15MinDistribution : ITimelineDistribution
{
    public DateTimeOffset Truncate(DateTimeOffset timestamp) => timestamp.TruncateToQuarterOfHour();
    public TimeSpan Period { get; } = TimeSpan.FromMinutes(15);
}

public class Timeline30MinDistribution : ITimelineDistribution
{
    public DateTimeOffset Truncate(DateTimeOffset timestamp) => timestamp.TruncateToHalfOfHour();
    public TimeSpan Period { get; } = TimeSpan.FromMinutes(30);
}

public class Timeline60MinDistribution : ITimelineDistribution
{
    public DateTimeOffset Truncate(DateTimeOffset timestamp) => timestamp.TruncateToHour();
    public TimeSpan Period { get; } = TimeSpan.FromHours(1);
}
