using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Shared;
using Weldeza.Shared.Models.TimelineActivity;
using Weldeza.Shared.Models;
using Weldeza.Utils.HierarchicalClustering;
using Xunit;

namespace Weldeza.Tests
{
    public class HierarchicalClusteringTests
    {
        private static readonly DateTimeOffset day = new(2026, 3, 16, 0, 0, 0, TimeSpan.Zero);

        private static TimelineEvent activity(int startHour, int startMinute, int minutes, string file)
        {
            var start = day.AddHours(startHour).AddMinutes(startMinute);
            return new TimelineEvent(start, start.AddMinutes(minutes), file, file + " window", false);
        }

        [Fact]
        public void CloseActivitiesFormOneClusterAndDistantOnesAnother()
        {
            // The events are not in time order, yet the assertions expect the morning cluster
            // first.
            var events = new List<TimelineEvent>
            {
                activity(14, 0, 10, "browser.exe"),
                activity(9, 0, 10, "code.exe"),
                activity(9, 11, 9, "code.exe"),
                activity(14, 12, 8, "browser.exe"),
                activity(9, 21, 9, "code.exe"),
            };

            // Wired as the dynamic timeline grouping does: centroid linkage, cut-off 9000.
            var linkage = new CentroidLinkage<TimelineCluster>(
                ClusteringUtils.GetDistanceBetweenTwoClusters, ClusteringUtils.CombineClusters);
            var clusters = ClusteringUtils.MakeClusters(ClusteringUtils.PrepareTimelineData(events), linkage, 9000);

            Assert.Equal(2, clusters.Count);

            var morning = clusters[0];
            Assert.Equal(day.AddHours(9), morning.StartTime);
            Assert.Equal(day.AddHours(9).AddMinutes(30), morning.EndTime);
            Assert.Equal(3, morning.Events.Count);
            Assert.All(morning.Events, e => Assert.Equal("code.exe", e.Filename));
            // Worked sum: 10 + 9 + 9 = 28 minutes of code.exe. The two one-minute gaps inside the
            // 09:00–09:30 span are not counted.
            Assert.Equal(TimeSpan.FromMinutes(28), morning.FileDurations["code.exe"]);

            var afternoon = clusters[1];
            Assert.Equal(new[] { "browser.exe" }, afternoon.Events.Select(e => e.Filename).Distinct());
            Assert.Equal(2, afternoon.Events.Count);
            // RealDuration is the 14:00–14:20 span, 20 minutes. The browser activity alone adds up
            // to only 10 + 8 = 18.
            Assert.Equal(TimeSpan.FromMinutes(20), afternoon.RealDuration);
        }
    

        [Fact]
        public void APieceCutAtATimeEntryStillClustersByItsFile()
        {
            // 09:25-10:05 runs into the 10:00-11:00 entry; its 09:25-10:00 piece joins the 09:00 work.
            var entry = new TimeEntry(1, null, day, "", day.AddHours(10), 3600, false, 1, null, null, null, null, null, 1,
                ImmutableList<long>.Empty, ImmutableList<Tag>.Empty, null, false, false, null, SyncStatus.InSync, null);
            // Runs 09:00–09:20 and 09:25–10:05. The entry starts at 10:00 and lasts 3600 s, so it
            // covers 10:00–11:00.
            var events = new List<TimelineEvent> { activity(9, 0, 20, "code.exe"), activity(9, 25, 40, "code.exe") };

            var clusters = TimelineDynamicGroupingProcessor.ProcessTimelineClustering(
                new List<TimeEntry> { entry }, events, day, day.AddHours(12));

            var timeline = Assert.Single(clusters, c => c.Type == TimelineEventsDynamicClusterType.Timeline);
            // The timeline cluster ends at 10:00, not 10:05: the part past the entry's start is
            // cut away, yet both pieces still count as events.
            Assert.Equal((day.AddHours(9), day.AddHours(10), 2), (timeline.Start, timeline.End, timeline.Events.Count));
            Assert.Single(clusters, c => c.Type == TimelineEventsDynamicClusterType.TimeEntry);
        }
    }
}
