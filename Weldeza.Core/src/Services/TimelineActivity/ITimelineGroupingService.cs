/*
 * Groups timeline events into clusters asynchronously in one of two ways. The fixed way uses an
 * interval for a selected date. The dynamic way uses time entries, a date and the current time.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimelineActivity;

namespace Weldeza.Core.Services.TimelineActivity
{
    public interface ITimelineGroupingService
    {
        Task<List<TimelineEventsCluster>> FixedClustering(DateTimeOffset selectedDate, List<TimelineEvent> timelineData, ActivityTimelineGroupingInterval interval);
        Task<List<TimelineEventsCluster>> DynamicClustering(List<TimeEntry> timeEntries, List<TimelineEvent> timelineData, DateTimeOffset date, DateTimeOffset now);
    }
}
