/*
 * Gives each external calendar event of a day a column and an overlap flag, then turns the events
 * into view blocks through the factory. A sweep runs over sorted start and end points: a start
 * takes the lowest free column, an end frees it again, and a count of open events decides which
 * blocks are marked as overlapping. Blocks come out in the order of the input events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public static class ExternalCalendarEventsBlocksPlacement
    {
        public static CalendarViewModel.ExternalCalendarEventBlocksForDateCollection ConvertEventsToBlocks(
            CalendarViewModel.ExternalCalendarEventsForDateCollection collection,
            ExternalCalendarEventBlockFactory blockFactory)
        {
            // Each OverlapData holds the layout result for one event, and the timestamps share
            // these objects, so values set during the sweep show up when the blocks are built.
            var overlaps = collection.Events.Select(e => new OverlapData(e as ExternalCalendarEvent)).ToArray();
            var timestamps = new List<TimeStampData>();
            foreach (var overlap in overlaps)
            {
                // An event with no positive length gets a single Empty point, which takes a column
                // and frees it at the same moment.
                if (overlap.Event.StartTime < overlap.Event.EndTime)
                {
                    timestamps.Add(new TimeStampData(TimeStampType.Start, overlap));
                    timestamps.Add(new TimeStampData(TimeStampType.End, overlap));
                }
                else
                {
                    timestamps.Add(new TimeStampData(TimeStampType.Empty, overlap));
                }
            }
            // List.Sort is not stable, so points with the same time and kind may come out in
            // either order.
            timestamps.Sort(timestampsComparison());
            var availableColumns = new HashSet<int>();
            var nextColumnIndex = 0;
            var numberOfOverlaps = 0;
            OverlapData lastOverlap = null;
            foreach (var (timestampType, timestampOverlap) in timestamps)
            {
                if (timestampType is TimeStampType.Start or TimeStampType.Empty)
                {
                    // A new column is made only when none is free, so the column count equals the
                    // most events open at once.
                    if (!availableColumns.Any())
                    {
                        availableColumns.Add(nextColumnIndex);
                        nextColumnIndex++;
                    }
                    // lastOverlap is the event started most recently with no End point since.
                    // Example: A 9–10, B 9:30–11 and C 10–10:30 give A column 0 and B column 1,
                    // flagging both. A ends at 10 before C starts, so C reuses column 0 and is
                    // flagged because B is still open.
                    if (numberOfOverlaps > 0)
                    {
                        timestampOverlap.IsOverlapping = true;
                        if (lastOverlap != null) lastOverlap.IsOverlapping = true;
                    }
                    var columnIndex = availableColumns.Min();
                    timestampOverlap.ColumnIndex = columnIndex;
                    availableColumns.Remove(columnIndex);
                    numberOfOverlaps++;
                    lastOverlap = timestampOverlap;
                }

                if (timestampType is TimeStampType.End or TimeStampType.Empty)
                {
                    // Empty points also reach here, undoing the column and count they took just
                    // above.
                    availableColumns.Add(timestampOverlap.ColumnIndex);
                    numberOfOverlaps--;
                    lastOverlap = null;
                }
            }

            return new CalendarViewModel.ExternalCalendarEventBlocksForDateCollection(
                overlaps.Select(blockData =>
                        blockFactory.Create(
                            blockData.Event,
                            collection.SelectedDate,
                            blockData.IsOverlapping,
                            blockData.ColumnIndex))
                    .ToImmutableList(),
                collection.SelectedDate,
                blockFactory.OneHourHeight);
        }

        private static Comparison<TimeStampData> timestampsComparison()
            => (event1, event2) =>
            {
                var start1 = event1.Type == TimeStampType.End ? event1.Block.Event.EndTime : event1.Block.Event.StartTime;
                var start2 = event2.Type == TimeStampType.End ? event2.Block.Event.EndTime : event2.Block.Event.StartTime;
                if (start1 == start2)
                {
                    // At equal times an End sorts before an Empty, and both sort before a Start.
                    // An event ending exactly when another begins therefore frees its column first
                    // and does not count as overlapping it.
                    var toOrderFirst = new Func<TimeStampType, int>(
                        t => t switch
                        {
                            TimeStampType.End => 0,
                            TimeStampType.Empty => 1,
                            _ => 2,
                        });
                    return toOrderFirst(event1.Type) - toOrderFirst(event2.Type);
                }
                return start1 < start2 ? -1 : 1;
            };

        private record OverlapData(ExternalCalendarEvent Event)
        {
            public bool IsOverlapping { get; set; }

            public int ColumnIndex { get; set; }
        }

        private record TimeStampData(TimeStampType Type, OverlapData Block);

        private enum TimeStampType
        {
            Start, End, Empty
        }
    }
}
