using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Utils.HierarchicalClustering
{
    public static class ClusteringUtils
    {
        /// <summary>
        /// Wraps each event in its own single-event cluster. Null or empty input gives an empty
        /// list.
        /// </summary>
        public static List<TimelineCluster> PrepareTimelineData(List<TimelineEvent> timelineEvents)
        {

            if (timelineEvents == null || timelineEvents.Count == 0)
                return new List<TimelineCluster>();

            return timelineEvents.Select(element =>
            {
                // The span here is both the clustered duration and the real duration. It is all
                // credited to the event's file.
                var duration = CalculateDuration(element.StartTime, element.EndTime);

                // Elementi nnosi u fileDurations listu.
                var fileDurations = new Dictionary<string, TimeSpan>
                {
                    { element.Filename, duration }
                };

                return new TimelineCluster
                {
                    StartTime = element.StartTime,
                    EndTime = element.EndTime,
                    Duration = duration,
                    Events = new List<TimelineEvent> { element },
                    RealDuration = duration,
                    FileDurations = fileDurations
                };
            }).ToList();
        }

        public static TimeSpan CalculateDuration(DateTimeOffset startTime, DateTimeOffset endTime)
            => endTime - startTime;

        // Ova metoda racuna udaljenost izmedju dva klastera, uzimajuci u obzir i fajlove iz kojih dolaze.
        public static double GetDistanceBetweenTwoClusters(TimelineCluster a, TimelineCluster b)
        {
            // Only files that take more than 10% of a cluster's summed duration count when
            // comparing clusters.
            var fileNamesA = a.FileDurations.Keys
                .Where(fileName => a.FileDurations[fileName] > a.Duration * 0.10)
                .ToList();

            var fileNamesB = b.FileDurations.Keys
                .Where(fileName => b.FileDurations[fileName] > b.Duration * 0.10)
                .ToList();

            // This factor is 1.5 when the significant files are identical and 3 when none are
            // shared.
            var fileSourceFactor = 3 - 1.5 * (fileNamesA.Intersect(fileNamesB).Count() * 1.0 / fileNamesA.Union(fileNamesB).Count()) * 1.0;
            // Stays zero when the spans overlap or touch, so the result is 0 for those pairs.
            var distanceInSeconds = 0.0;

            // Proveravamo da li se dva cvora uopste preklapaju ili je razmak izmedju njih. Odnosno jednostavna logika za izracunavanje.
            if (a.StartTime > b.EndTime)
            {
                distanceInSeconds = (a.StartTime - b.EndTime).TotalSeconds;

            }
            if (b.StartTime > a.EndTime)
            {
                distanceInSeconds = (b.StartTime - a.EndTime).TotalSeconds;
            }
            // The gap times the file factor times the total span divided by the summed durations.
            // For a at 0–60s and b at 120–180s with the same files: 60 × 1.5 × (180/120) = 135.
            return distanceInSeconds * fileSourceFactor *
                ((TimeSpan)((a.EndTime > b.EndTime ? a.EndTime : b.EndTime) - (a.StartTime > b.StartTime ? b.StartTime : a.StartTime)) / (a.Duration + b.Duration).TotalSeconds).TotalSeconds;
        }

        // Kada spajamo klastere glavna stvar koja se ispituje jeste da se agregiraju pocetak i kraj svih klastera.
        // Te da se vidi utrosak vremena kroz custom metodu
        public static TimelineCluster CombineClusters(List<TimelineCluster> clusters)
        {
            // An empty group gives an empty cluster with default times.
            if (clusters.None())
                return new TimelineCluster();

            var result = clusters.Aggregate((acc, curr) =>
            {
                var start = acc.StartTime < curr.StartTime ? acc.StartTime : curr.StartTime;
                var end = acc.EndTime > curr.EndTime ? acc.EndTime : curr.EndTime;

                // Time per file is summed across members. A file present on only one side keeps
                // that side's time.
                var fileDurations = acc.FileDurations.Keys
                    .Concat(curr.FileDurations.Keys)
                    .Distinct()
                    .ToDictionary(
                        fileName => fileName,
                       fileName =>
                       (acc.FileDurations.TryGetValue(fileName, out var accDuration) ? accDuration : TimeSpan.Zero) +
                       (curr.FileDurations.TryGetValue(fileName, out var currDuration) ? currDuration : TimeSpan.Zero)
                    );

                return new TimelineCluster
                {
                    StartTime = start,
                    EndTime = end,
                    Duration = acc.Duration + curr.Duration,
                    Events = acc.Events.Concat(curr.Events).ToList(),
                    RealDuration = end - start,
                    FileDurations = fileDurations
                };
            });
            return result;
        }

        // Glavna metoda koja sluzi za pravljenje klastera i mergovanje.
        public static List<TimelineCluster> MakeClusters(List<TimelineCluster> data, AbstractLinkage<TimelineCluster> lc, int th)
        {

            var hc = new HierarchicalClustering<TimelineCluster>(data, lc);
            var rootCluster = hc.Cluster();
            var dendrogram = new Dendrogram<TimelineCluster>(rootCluster, th);
            return dendrogram.ExtractClustersAsRefs()
                .Select(CombineClusters)
                .OrderBy(x => x.StartTime)
                .ToList();
        }
    }
}
