/*
 * Exposes both grouping modes as tasks, running each synchronous processor on the thread pool
 * through Task.Run so callers can await the result without blocking.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimelineActivity;

namespace Weldeza.Core.Services.TimelineActivity
{
    public class TimelineGroupingService : ITimelineGroupingService
    {
        /// <summary>
        /// The lists are passed by reference and read on the background thread, so they should stay
        /// unchanged until the task completes.
        /// </summary>
        public Task<List<TimelineEventsCluster>> DynamicClustering(List<TimeEntry> timeEntries, List<TimelineEvent> timelineData, DateTimeOffset date, DateTimeOffset now)
            => Task.Run(() => TimelineDynamicGroupingProcessor.ProcessTimelineClustering(timeEntries, timelineData, date, now));

        public Task<List<TimelineEventsCluster>> FixedClustering(DateTimeOffset selectedDate, List<TimelineEvent> timelineData, ActivityTimelineGroupingInterval interval)
            => Task.Run(() => TimelineFixedGroupingProcessor.ProcessTimelineClustering(selectedDate, timelineData, interval));
    }
}
