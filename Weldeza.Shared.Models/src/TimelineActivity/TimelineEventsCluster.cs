/*
 * Immutable record for a cluster of timeline events: its span, two durations, the event list, a
 * date, the grouping method and the cluster type.
 */
using System;
using System.Collections.Immutable;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Shared.Models.TimelineActivity;

public record TimelineEventsCluster(
    DateTimeOffset Start,
    DateTimeOffset End,
    TimeSpan Duration,
    TimeSpan TotalDuration,
    ImmutableList<TimelineEvent> Events,
    DateTimeOffset Date,
    ActivityTimelineGroupingMethod GroupingMethod,
    TimelineEventsDynamicClusterType Type
);
