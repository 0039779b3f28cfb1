/*
 * Lays out one day's time entries side by side by sweeping over their start and end points. Each
 * entry becomes mutable overlap data, and its points are sorted by whole minute with ends first.
 * The sweep then hands each starting entry the lowest free column and flags entries that share
 * time. The factory finally builds a block for each entry in its original order, using the
 * computed column and flag. Running entries are measured against the factory's current time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;

namespace Weldeza.Core.Desktop.UI.CalendarUI;

public static class TimeEntryBlocksPlacement
{
    public static CalendarViewModel.TimeEntryBlocksForDateCollection ConvertTimeEntriesToBlocks(
        CalendarViewModel.TimeEntriesForDateCollection collection,
        TimeEntryBlockFactory timeEntryBlockFactory,
        HashSet<long> workspacesWithFavoritesAvailable,
        HashSet<long> workspacesWithSplitTimeEntryAvailable)
    {
        // The column and flag are written here during the sweep and read back when the blocks are
        // built.
        var blockDatas = collection
            .TimeEntries
            .Select(timeEntry => new OverlapData(timeEntry))
            .ToArray();

        var timesStamps = new List<TimeStampData>();
        foreach (var blockData in blockDatas)
        {
            // An entry that ends within the minute it starts (the points are sorted by whole
            // minutes) or before it starts, measured against now when still running, gets a
            // single Empty point, so it takes a column and frees it at once.
            if (blockData.TimeEntry.Start.RoundDownToMinute() < blockData.TimeEntry.StopTimeOrNow(() => timeEntryBlockFactory.Now).RoundDownToMinute())
            {
                timesStamps.Add(new TimeStampData(TimeStampType.Start, blockData));
                timesStamps.Add(new TimeStampData(TimeStampType.End, blockData));
            }
            else
            {
                timesStamps.Add(new TimeStampData(TimeStampType.Empty, blockData));
            }
        }

        // The order of the points decides the columns, so the sweep below depends on this sort.
        timesStamps.Sort(timestampsComparison(() => timeEntryBlockFactory.Now));

        // Holds the column indexes that are currently free; a new column is opened only when none
        // is free.
        var availableColumns = new HashSet<int>();
        int nextNewColumnIndex = 0, overlapCount = 0;
        OverlapData? lastAdded = null;

        foreach (var timeStamp in timesStamps)
        {
            var (type, block) = timeStamp;
            if (type is TimeStampType.Start or TimeStampType.Empty)
            {
                if (!availableColumns.Any())
                {
                    availableColumns.Add(nextNewColumnIndex);
                    nextNewColumnIndex++;
                }

                // A nonzero count means another entry is still open. The new entry is flagged, and
                // so is the previous one when no entry has ended since it was placed.
                if (overlapCount > 0)
                {
                    block.IsOverlapping = true;
                    if (lastAdded != null)
                        lastAdded.IsOverlapping = true;
                }

                // The lowest free column is reused. For example, A from 9:00 to 10:00 takes column
                // 0 and B from 9:30 to 11:00 takes column 1. C starting at 10:00 gets column 0
                // again, because A's end sorts first.
                var columnIndex = availableColumns.Min();
                block.ColumnIndex = columnIndex;
                availableColumns.Remove(columnIndex);
                overlapCount++;
                lastAdded = block;
            }

            // An Empty point both takes and frees a column in the same pass.
            if (type is TimeStampType.End or TimeStampType.Empty)
            {
                availableColumns.Add(block.ColumnIndex);
                overlapCount--;
                lastAdded = null;
            }
        }

        var blocks = blockDatas
            .Select(blockData => timeEntryBlockFactory.Create(
                blockData.TimeEntry,
                collection.SelectedDate,
                workspacesWithFavoritesAvailable.Contains(blockData.TimeEntry.WorkspaceId),
                workspacesWithSplitTimeEntryAvailable.Contains(blockData.TimeEntry.WorkspaceId),
                blockData.IsOverlapping,
                blockData.ColumnIndex))
            .ToImmutableList();

        return new CalendarViewModel.TimeEntryBlocksForDateCollection(
            blocks,
            collection.SelectedDate,
            timeEntryBlockFactory.OneHourHeight);
    }

    private static Comparison<TimeStampData> timestampsComparison(Func<DateTimeOffset> getNow)
    {
        return (te1, te2) =>
        {
            // End points use the stop time, or now when the entry is running; Start and Empty
            // points use the start time.
            var time1Date = te1.Type == TimeStampType.End ? te1.Block.TimeEntry.StopTimeOrNow(getNow) : te1.Block.TimeEntry.Start;
            var time2Date = te2.Type == TimeStampType.End ? te2.Block.TimeEntry.StopTimeOrNow(getNow) : te2.Block.TimeEntry.Start;

            time1Date = time1Date.RoundDownToMinute();
            time2Date = time2Date.RoundDownToMinute();

            if (time1Date == time2Date)
            {
                // Within the same minute, End sorts before Empty and Empty before Start. An entry
                // that starts the minute another ends can then reuse its column without being
                // counted as overlapping.
                Func<TimeStampType, int> order = t => t switch
                {
                    TimeStampType.End => 0,
                    TimeStampType.Empty => 1,
                    _ => 2
                };

                return order(te1.Type) - order(te2.Type);
            }

            // Different minutes never compare equal, so only same-minute points reach the type
            // order above.
            return time1Date < time2Date ? -1 : 1;
        };
    }

    private enum TimeStampType
    {
        Start,
        End,
        Empty
    }

    private record OverlapData(TimeEntry TimeEntry)
    {
        public bool IsOverlapping { get; set; }

        public int ColumnIndex { get; set; }
    }

    [SuppressMessage("ReSharper", "ShiftExpressionRealShiftCountIsZero", Justification = "Idk what's wrong with ReSharper for this class.")]
    private record TimeStampData(TimeStampType Type, OverlapData Block);
}
