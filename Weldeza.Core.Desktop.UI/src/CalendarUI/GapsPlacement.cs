/*
 * Builds the clickable gaps shown between the time entry blocks of one day. GenerateGaps walks the
 * blocks in their given order and compares each block's top with the lowest bottom seen so far.
 * addGapIfAppropriate decides whether the space is large enough and builds the GapViewModel. On
 * the current day, one more gap runs from the last block down to the current-time position.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public static class GapsPlacement
    {
        public static IEnumerable<GapViewModel> GenerateGaps(
            CalendarViewModel.TimeEntryBlocksForDateCollection timeEntryBlocks,
            int currentTimeOffset,
            double oneHourHeight,
            DateTimeOffset currentDateTime,
            bool isManualMode,
            ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> openEditDialog,
            Func<TimeSpan, TimeSpan?, TimeEntryStartOrigin, Task<TimeEntry>> createTimeEntry)
        {
            var gaps = new List<GapViewModel>();
            TimeEntryBlockViewModel lastTimeEntry = null;

            foreach (var timeEntry in timeEntryBlocks.TimeEntryBlocks)
            {
                // This is null when there is no previous block or when that block has no end.
                var newDuration = lastTimeEntry != null && lastTimeEntry.End != null
                    ? timeEntry.Start - lastTimeEntry.End
                    : null;

                addGapIfAppropriate(lastTimeEntry, newDuration, timeEntry.VerticalOffset, oneHourHeight, gaps, openEditDialog, createTimeEntry, false);
                // Keeping the block with the greatest Bottom means a short block inside a longer
                // one opens no gap before the next block.
                lastTimeEntry = lastTimeEntry == null || timeEntry.Bottom > lastTimeEntry.Bottom
                    ? timeEntry
                    : lastTimeEntry;
            }

            if (timeEntryBlocks.Date == currentDateTime.Date)
            {
                // Outside manual mode the trailing gap has no duration and is marked running. In
                // manual mode it lasts from the last end until now.
                var newDuration = isManualMode && lastTimeEntry != null && lastTimeEntry.End != null
                ? (DateTimeOffset)currentDateTime.LocalDateTime - lastTimeEntry.End
                : null;
                addGapIfAppropriate(lastTimeEntry, newDuration, currentTimeOffset, oneHourHeight, gaps, openEditDialog, createTimeEntry, !isManualMode);
            }

            return gaps;
        }

        private static void addGapIfAppropriate(
            TimeEntryBlockViewModel lastTimeEntry,
            TimeSpan? duration,
            double nextTop,
            double oneHourHeight,
            List<GapViewModel> gaps,
            ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> openEditDialog,
            Func<TimeSpan, TimeSpan?, TimeEntryStartOrigin, Task<TimeEntry>> createTimeEntry,
            bool isRunning)
        {
            var lastPotentialBottom = lastTimeEntry?.Bottom;
            const double minimumSeparationBetweenBlocks = 10;
            // Example: a bottom of 100 and a nextTop of 150 give a gap at offset 101 with height
            // 48. A nextTop of 105 gives no gap.
            if (lastPotentialBottom == null || nextTop < lastPotentialBottom + minimumSeparationBetweenBlocks)
                return;

            if (lastTimeEntry.End == null)
                return;

            // The gap starts at the previous block's end, taken as local time of day.
            var startTime = lastTimeEntry.End.Value.ToLocalTime().TimeOfDay;
            var startMargin = lastPotentialBottom.Value + 1;
            var height = nextTop - lastPotentialBottom.Value - 2;
            var gap = new GapViewModel(startTime, duration, startMargin, height, oneHourHeight, isRunning)
            {
                OpenEditDialog = openEditDialog,
                CreateTimeEntry = createTimeEntry
            };

            gaps.Add(gap);
        }
    }
}
