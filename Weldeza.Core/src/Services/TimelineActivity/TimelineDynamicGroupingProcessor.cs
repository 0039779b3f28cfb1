using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimelineActivity;
using Weldeza.Utils.HierarchicalClustering;

namespace Weldeza.Core.Services.TimelineActivity;

public static class TimelineDynamicGroupingProcessor
{
    /// <summary>
    /// Distance cutoff passed to MakeClusters for timeline groups; only timeline-named intervals
    /// use it, time entry groups are never split.
    /// </summary>
    private const int threshold = 9000;

    // We always need a time entry group
    // When it exists, we assign as groups each time entry, so that they're untouched.

    // If a time entry doesn't exist, and we have timeline events between X and Y
    // We split it into multiple groups that we run the clustering algorithm, combining clusters in the group and then breaking them apart again at the end.
    // This prevents breaking time entries apart because of where they're located spatially on the timeline

    // One caveat to this approach is that after breaking the intervals by timeline entries, it's possible that there'll be some events left that aren't in a group anymore. So we run the dynamic clustering again based on the gaps found between time entries and we end with the same amount of clusters but with the events in the correct 'interval'.
    private const string noMatchGroup = "noMatch";
    private const string timeEntryGroup = "timeEntry";
    private const string timelineGroup = "timeline";

    public static List<TimelineEventsCluster> ProcessTimelineClustering(
        List<TimeEntry> timeEntries,
        List<TimelineEvent> timelineData,
        DateTimeOffset date,
        DateTimeOffset now)
    {
        // The day is the half-open span [date, date + 1 day); events and time entries are clipped
        // to it before any grouping.
        var dayEnd = date.AddDays(1);
        var clampedTimelineEvents = clampEventsToDay(timelineData, date, dayEnd);
        var processedTimeline = ClusteringUtils.PrepareTimelineData(clampedTimelineEvents);
        // One combined cluster of the whole day gives the span that SplitDayIntoIntervals divides
        // around the merged time entries.
        var combinedCluster = ClusteringUtils.CombineClusters(processedTimeline);

        var intervals = mergeTimeEntryIntervals(timeEntries, now, date, dayEnd);
        var activityIntervals = TimelineUtility.SplitDayIntoIntervals(combinedCluster, intervals, timelineGroup);
        var groups = groupClusters(processedTimeline, activityIntervals);
        
        // Must run before createFinalIntervals, because it adds the pieces of unmatched events
        // into the named groups that the final intervals read.
        breakPotentialOverlappingEvents(activityIntervals, groups);
        var finalIntervals = createFinalIntervals(activityIntervals, groups);
        
        var linkageCluster = new CentroidLinkage<TimelineCluster>(ClusteringUtils.GetDistanceBetweenTwoClusters, ClusteringUtils.CombineClusters);
        var timelineClusters = convertIntervalToClusters(finalIntervals, linkageCluster);

        // Distinct relies on the equality of TimelineClusterWithType, so identical clusters from
        // different intervals appear once.
        return timelineClusters.Distinct().Select(cluster => new TimelineEventsCluster(cluster.StartTime, cluster.EndTime, cluster.Duration, cluster.RealDuration, cluster.Events.ToImmutableList(), date, ActivityTimelineGroupingMethod.Dynamic, cluster.Type)).ToList();
    }

    // groups each cluster based on its bounds, returning it's matching interval name
    private static Dictionary<string, List<TimelineCluster>> groupClusters(List<TimelineCluster> processedTimeline, List<ActivityInterval> intervals)
    {
        // Clusters that intersect no interval land under "noMatch"; that key is later split by
        // breakPotentialOverlappingEvents.
        var groups = processedTimeline
            .GroupBy(timelineEvent => TimelineUtility.GetIntersectingInterval(intervals, timelineEvent)?.Name ?? noMatchGroup)
            .ToDictionary(group => group.Key, group => group.ToList());
        return groups;
    }

    // after groups are assigned, clustering is run for each of them.
    // this flattens out clusters that have a type different than timeline (e.g: timeEntry)
    private static List<TimelineClusterWithType> convertIntervalToClusters(List<ActivityIntervalWithTimelineClusters> finalIntervals, CentroidLinkage<TimelineCluster> linkageCluster)
    {
        var timelineClusters = new List<TimelineClusterWithType>();
        foreach (var interval in finalIntervals)
        {
            // Timeline intervals with no events are dropped, while time entry intervals are kept
            // even when empty so every tracked period still shows a block.
            if (interval.Name.StartsWith(timelineGroup) && interval.Events.Count > 0)
            {
                var processed = processTimelineGroup(interval, linkageCluster);
                timelineClusters.AddRange(processed);
            }
            else if (interval.Name.StartsWith(timeEntryGroup))
            {
                var processed = processTimeEntryGroup(interval);
                timelineClusters.Add(processed);
            }
        }
        return timelineClusters;
    }

    // we split the group into clusters and assign the type accordingly
    private static List<TimelineClusterWithType> processTimelineGroup(ActivityIntervalWithTimelineClusters interval, CentroidLinkage<TimelineCluster> linkageCluster)
    {
        var clusters = ClusteringUtils.MakeClusters(interval.Events, linkageCluster, threshold);
        return clusters
            .Select(cluster => new TimelineClusterWithType(cluster, TimelineEventsDynamicClusterType.Timeline))
            .ToList();
    }

    // Gets type, combines all events into a single cluster, because time entries don't need multiple ones
    private static TimelineClusterWithType processTimeEntryGroup(ActivityIntervalWithTimelineClusters interval)
    {
        var combinedClusters = ClusteringUtils.CombineClusters(interval.Events);
        // Bounds come from the interval, not the events, so the block covers the whole time entry;
        // RealDuration is the wall-clock span while Duration is summed activity.
        return new TimelineClusterWithType
        {
            StartTime = interval.StartTime,
            EndTime = interval.EndTime,
            Type = TimelineEventsDynamicClusterType.TimeEntry,
            Duration = combinedClusters.Duration,
            Events = combinedClusters.Events,
            FileDurations = combinedClusters.FileDurations,
            RealDuration = interval.EndTime - interval.StartTime
        };
    }

    // creates a list of aactivityIntervals with timelineClusters
    private static List<ActivityIntervalWithTimelineClusters> createFinalIntervals(List<ActivityInterval> intervals, Dictionary<string, List<TimelineCluster>> groups)
    {
        return intervals
            .Select(interval =>
            {
                // Intervals with no group get an empty list, so downstream code never sees null
                // Events.
                var events = groups.TryGetValue(interval.Name, out var e) ? e : new List<TimelineCluster>();
                var intervalWithEvents = new ActivityIntervalWithTimelineClusters(interval, events);
                return intervalWithEvents;
            })
            .ToList();
    }

    private static void breakPotentialOverlappingEvents(List<ActivityInterval> intervals, Dictionary<string, List<TimelineCluster>> groups)
    {
        // Nothing to redistribute when every cluster already matched an interval.
        if (!groups.ContainsKey(noMatchGroup) || groups[noMatchGroup].Count == 0)
            return;

        // Iterating the noMatch list while adding to other keys is fine only because pieces carry
        // interval names; a piece named "noMatch" would modify the list being enumerated.
        foreach (var @event in groups[noMatchGroup])
        {
            // clamp them to the intervals
            var brokenEvents = TimelineUtility.BreakOverlappingEventsIntoIntervalBound(intervals, @event);
            foreach (var brokenEvent in brokenEvents)
            {
                addEventToGroups(brokenEvent, groups);
            }
        }
    }

    // puts event in correct interval group - we'll run the dynamic clustering for the group again after breaking overlaps
    // this generates clusters that are the same as before, but makes it so the ones that broke apart end up in the correct group again
    private static void addEventToGroups(NamedTimelineCluster @event, Dictionary<string, List<TimelineCluster>> groups)
    {
        // Creates the group on demand, since an interval may have had no whole cluster inside it
        // before splitting.
        if (!groups.ContainsKey(@event.Name))
        {
            groups[@event.Name] = new List<TimelineCluster>();
        }

        groups[@event.Name].Add(new TimelineCluster
        {
            StartTime = @event.StartTime,
            EndTime = @event.EndTime,
            Duration = @event.Duration,
            RealDuration = @event.RealDuration,
            Events = @event.Events,
            FileDurations = @event.FileDurations
        });
    }

    private static List<TimelineEvent> clampEventsToDay(List<TimelineEvent> timelineData, DateTimeOffset dayStart, DateTimeOffset dayEnd)
    {
        // Keeps only events overlapping the day and trims them, e.g. 23:50 to 00:20 becomes 23:50
        // to 24:00.
        return timelineData
            .Where(e => e.EndTime > dayStart && e.StartTime < dayEnd)
            .Select(e => new TimelineEvent(
                StartTime: e.StartTime.Max(dayStart),
                EndTime: e.EndTime.Min(dayEnd),
                Filename: e.Filename,
                Title: e.Title,
                e.Idle))
            .ToList();
    }

    private static List<ActivityInterval> mergeTimeEntryIntervals(List<TimeEntry> timeEntries, DateTimeOffset now, DateTimeOffset dayStart, DateTimeOffset dayEnd)
    {
        // A running entry with no stop time is treated as ending at now, then clipped to the day.
        var timeEntryIntervals = timeEntries
            .Select(te => (te.Start, stop: te.StopTimeOrNow(() => now)))
            .Where(te => te.stop > dayStart && te.Start < dayEnd)
            .Select(te => new ActivityInterval
            {
                StartTime = te.Start.Max(dayStart),
                EndTime = te.stop.Min(dayEnd),
                Name = timeEntryGroup
            })
            .ToList();

        // Overlapping or touching time entries are merged so a block is never counted twice.
        return TimelineUtility.MergeIntervals(timeEntryIntervals, timeEntryGroup);
    }
}

// extension of activity group for clusters
internal class ActivityIntervalWithTimelineClusters : ActivityInterval
{
    public ActivityIntervalWithTimelineClusters(ActivityInterval activityInterval, List<TimelineCluster> clusters)
    {
        StartTime = activityInterval.StartTime;
        EndTime = activityInterval.EndTime;
        Name = activityInterval.Name;
        Events = clusters;
    }
    public List<TimelineCluster> Events { get; set; }
}

// utility class for naming clusters and splitting overlaps
internal class NamedTimelineCluster : TimelineCluster
{
    public string Name { get; set; }
}

// gives a type to cluster
internal class TimelineClusterWithType : TimelineCluster
{
    public TimelineClusterWithType()
    {
    }

    public TimelineClusterWithType(TimelineCluster cluster, TimelineEventsDynamicClusterType type)
    {
        StartTime = cluster.StartTime;
        EndTime = cluster.EndTime;
        Events = cluster.Events;
        Duration = cluster.Duration;
        RealDuration = cluster.RealDuration;
        FileDurations = cluster.FileDurations;
        Type = type;
    }
    public TimelineEventsDynamicClusterType Type { get; set; }
}
