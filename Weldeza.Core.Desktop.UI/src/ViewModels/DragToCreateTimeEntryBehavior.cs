/*
 * Turns a vertical drag on the calendar into a new time entry. Raw positions pushed into Dragging
 * are snapped using the latest preferences and hour height, then drive both the preview rectangle
 * and a tooltip showing the dragged start and end times. Cancelling or completing the drag pushes
 * null into the preview stream, which hides the tooltip. On completion, the released position is
 * snapped again and converted from pixels to a start and duration. It is then handed to a command
 * that creates the entry and, if one comes back, opens the edit dialog for it. All subscriptions
 * are added to the caller's CompositeDisposable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Models;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class DragToCreateTimeEntryBehavior : ReactiveObject
    {
        private readonly Action<EditTimeEntryDialogViewModelInput> openEditDialogCommand;
        private readonly Func<TimeSpan, TimeSpan?, TimeEntryStartOrigin, Task<TimeEntry>> createTimeEntry;

        /// <summary>
        /// Callers push raw, unsnapped positions here while the drag is in progress.
        /// </summary>
        public Relay<DragActionPositioning> Dragging { get; } = new Relay<DragActionPositioning>();
        [Reactive] public string TooltipText { get; private set; }
        [Reactive] public bool IsTooltipVisible { get; private set; }
        public Relay<DragActionPositioning> DragCompleted { get; } = new Relay<DragActionPositioning>();
        public Relay DragCancelled { get; } = new Relay();
        /// <summary>
        /// Emits snapped positions during a drag and null once it ends or is cancelled; the tooltip
        /// visibility below treats null as hidden.
        /// </summary>
        public IObservable<DragActionPositioning> DragPreviewRectanglePositioning { get; private set; }
        public ReactiveCommand<DragActionTimeBlock, Unit> CreateTimeEntryFromDragAction { get; private set; }

        public DragToCreateTimeEntryBehavior(
            Action<EditTimeEntryDialogViewModelInput> openEditDialogCommand,
            Func<TimeSpan, TimeSpan?, TimeEntryStartOrigin, Task<TimeEntry>> createTimeEntry,
            IObservable<double> hourHeight,
            IObservable<Preferences> preferences,
            IObservable<bool> hideStartAndEndTimes,
            CompositeDisposable disposable)
        {
            this.openEditDialogCommand = openEditDialogCommand;
            this.createTimeEntry = createTimeEntry;

            CreateTimeEntryFromDragAction = ReactiveCommand.CreateFromTask<DragActionTimeBlock>(
                createTimeEntryAndEdit
            );

            // WithLatestFrom drops any drag position that arrives before both preferences and
            // hourHeight have emitted at least once.
            var snappedDragging = Dragging
                .WithLatestFrom(preferences, hourHeight, snapPositioning);

            DragPreviewRectanglePositioning = Observable.Merge(
                    snappedDragging,
                    DragCancelled.SelectValue((DragActionPositioning)null),
                    DragCompleted.SelectValue((DragActionPositioning)null));

            DragPreviewRectanglePositioning.CombineLatest(hideStartAndEndTimes,
                    (pos, hideTimes) => pos != null && !hideTimes)
                .Subscribe(isVisible => IsTooltipVisible = isVisible)
                .DisposeWith(disposable);

            // DragCompleted carries the raw final position, so it is snapped here too; otherwise
            // the created entry could differ from the rectangle the user saw.
            DragCompleted
                .WithLatestFrom(preferences, hourHeight, snapPositioning)
                .WithLatestFrom(hourHeight, convertToTimeBlock)
                .InvokeCommand(CreateTimeEntryFromDragAction)
                .DisposeWith(disposable);

            // CombineLatest also re-formats the tooltip when the hour height or preferences change
            // mid-drag, reusing the last snapped position.
            snappedDragging
                .CombineLatest(hourHeight, convertToTimeBlock)
                .CombineLatest(preferences, getDraggedPeriodAsText)
                .Subscribe(text => TooltipText = text)
                .DisposeWith(disposable);
        }

        private DragActionPositioning snapPositioning(
            DragActionPositioning positioning,
            Preferences preferences,
            double hourHeight)
        {
            // The origin snaps to the initial-location step and the moving edge to the duration
            // step, so the two ends may use different grids.
            var originOffset = snapVerticalOffset(positioning.OriginVerticalOffset, preferences.CalendarSnapInitialLocation, hourHeight);
            var currentOffset = snapVerticalOffset(positioning.CurrentVerticalOffset, preferences.CalendarSnapDuration, hourHeight);

            return new DragActionPositioning(originOffset, currentOffset);
        }

        private async Task createTimeEntryAndEdit(DragActionTimeBlock timeBlock)
        {
            var timeEntry = await createTimeEntry(timeBlock.Start, timeBlock.Duration, TimeEntryStartOrigin.CalendarDragToCreate);
            // A null result means no entry was created, so no dialog is opened.
            if (timeEntry == null) return;
            var editTimeEntryInput = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                new[] { timeEntry.Id },
                true,
                EditTimeEntryUiElement.Description,
                EditTimeEntryDialogMode.EditExistingTimeEntry,
                true,
                (SyncStatus?)null,
                false,
                null
            );
            openEditDialogCommand(editTimeEntryInput);
        }

        private DragActionTimeBlock convertToTimeBlock(DragActionPositioning positioning, double hourHeight)
        {
            // Pixels become hours by dividing by one hour's height: with hourHeight 60, Top 90
            // gives 1.5 h (01:30) and Height 45 gives 45 minutes; only the start is rounded down
            // to a minute.
            var start = TimeSpan.FromHours(positioning.Top / hourHeight).RoundDownToMinute();
            var duration = TimeSpan.FromHours(positioning.Height / hourHeight);
            return new DragActionTimeBlock(start, duration);
        }

        private string getDraggedPeriodAsText(DragActionTimeBlock timeBlock, Preferences preferences)
        {
            var startText = timeBlock.Start.ToFormattedTimeOfDay(preferences.TimeOfDayFormat);
            var endText = timeBlock.Stop.ToFormattedTimeOfDay(preferences.TimeOfDayFormat);
            return $"{startText} - {endText}";
        }

        private static double snapVerticalOffset(double offset, SnapTime snapTime, double hourHeight)
        {
            if (snapTime == SnapTime.NoSnapping) return offset;

            var snapMinutes = snapTime.ToMinutes();
            // The offset becomes a time, is rounded to the snap step and is turned back into
            // pixels: with hourHeight 60 and a 15-minute step, offset 37 is 37 minutes, rounds to
            // 30 and returns 30.
            var nonSnappedTime = TimeSpan.FromHours(offset / hourHeight);
            return nonSnappedTime.RoundToNearestMinutes(snapMinutes).TotalHours * hourHeight;
        }

        public record DragActionTimeBlock(TimeSpan Start, TimeSpan Duration)
        {
            /// <summary>
            /// End time shown in the tooltip.
            /// </summary>
            public TimeSpan Stop => Start + Duration;
        }
    }
}
