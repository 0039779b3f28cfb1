/*
 * Plain data holders for timeline clustering. ActivityInterval is a named time span.
 * TimelineCluster groups timeline events with their start and end, two durations and per-file
 * durations.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class ActivityInterval
    {
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public string Name { get; set; }
    }

    public class TimelineCluster
    {
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public List<TimelineEvent> Events { get; set; }
        public TimeSpan Duration { get; set; }
        public TimeSpan RealDuration { get; set; }
        public Dictionary<string, TimeSpan> FileDurations { get; set; }

        /// <summary>
        /// Sets both collections to empty so a new instance doesn't hold null for them until they
        /// are assigned.
        /// </summary>
        public TimelineCluster()
        {
            Events = new List<TimelineEvent>();
            FileDurations = new Dictionary<string, TimeSpan>();
        }
    }
}
