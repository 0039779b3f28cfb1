/*
 * Holds one time entry's block on a day calendar: its pixel position and height, its
 * drag-and-resize behaviour, and the tooltip and duration text shown while it changes. Position
 * and duration are tied together through reactive streams: outside a drag, each Duration emission
 * places the block from Start and End; during a drag, height changes are turned back into a
 * snapped Duration. Pixels and time are converted at OneHourHeight pixels per hour, with optional
 * snapping taken from the preferences. When a drag finishes, SaveDurationChange turns the current
 * offset and Duration into an update DTO and hands it to the injected updateTimeEntry delegate.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.EqualityComparers;
using Weldeza.Shared.Models.Settings;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Transformations;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Model.Extensions;
using System.Collections.Immutable;
using System.Linq;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public class TimeEntryBlockViewModel : ReactiveObject
    {
        private readonly ITimeService timeService;
        /// <summary>
        /// Receives the finished DTO and which part of the block changed; this class only builds
        /// the DTO and passes the element through unchanged.
        /// </summary>
        private readonly Func<UpdateTimeEntryDto, TimeEntryChangeElement, Task> updateTimeEntry;
        private readonly Preferences preferences;
        private readonly DateTime selectedDate;
        /// <summary>
        /// Entries that cross midnight are drawn clipped to the selected day, so these two flags
        /// decide whether the block's top and bottom edges are real times or day boundaries.
        /// </summary>
        private readonly bool startedOnSelectedDate;
        private readonly bool endedOnSelectedDate;

        [Reactive]
        public double VerticalOffset { get; set; }

        [Reactive]
        public double Height { get; set; }

        [Reactive]
        public bool IsDragged { get; set; }

        public TimeEntry TimeEntry { get; }
        public string Color { get; }
        public DateTimeOffset Start { get; }
        public DateTimeOffset? End { get; }
        public bool IsEndedBeforeNow { get; }

        public string StartTimeString { get; }
        public string EndTimeString { get; }

        public ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> OpenEditDialog { get; }
        public RelayCommand<TimeEntryBlockViewModel> RemoveTimeEntry { get; }
        public RelayCommand<TimeEntryBlockViewModel> ContinueTimeEntry { get; }
        public RelayCommand<TimeEntryBlockViewModel> StartTimeEntryFromEnd { get; }
        public RelayCommand<TimeEntryBlockViewModel> CreateTimeEntryFromEnd { get; }
        public RelayCommand<TimeEntryBlockViewModel> SplitTimeEntry { get; }
        public ReactiveCommand<TimeEntryBlockViewModel, Unit> PinAsFavorite { get; }
        public RelayCommand<TimeEntryBlockViewModel> CreateDesktopShortcut { get; }
        public ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeFirstTimeEntryStopCommand { get; }
        public ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeLastTimeEntryStartCommand { get; }
        public RelayCommand<TimeEntryBlockViewModel> AcceptTimeEntrySuggestion { get; }
        public RelayCommand<TimeEntryBlockViewModel> DismissTimeEntrySuggestion { get; }

        [ObservableAsProperty]
        public bool IsTooltipVisible { get; }
        [Reactive]
        public string TooltipText { get; private set; }
        public int ColumnIndex { get; }
        public bool IsOverlapping { get; }
        public bool AreFavoritesAvailable { get; }
        public bool IsSplitTimeEntryAvailable { get; }
        public double OneHourHeight { get; }

        /// <summary>
        /// Emits the entry's duration; its subscribers in the constructor keep the tooltip, the
        /// duration text and the block position in step with it.
        /// </summary>
        public BehaviorRelay<TimeSpan> Duration { get; set; }
        public IObservable<double> HeightObservable { get; }

        public IObservable<bool> CanResizeOnBottom { get; private set; }
        public bool CanResizeOnTop { get; private set; }
        public IObservable<string> DurationString { get; }

        public ImmutableList<string> TagNames { get; }

        public bool IsSingleDayTimeEntry { get; }

        // Line Properties
        public long TimeEntryId => TimeEntry.Id;
        public bool HasTags => !TimeEntry.Tags.IsEmpty;
        public bool IsBillable => TimeEntry.IsBillable;
        public string Description => TimeEntry.Description;
        public string ProjectName => TimeEntry.Project?.Name;
        public string ClientName => TimeEntry.Project?.Client?.Name;
        public string TaskName => TimeEntry.Task?.Name;

        public bool IsNotSynced
        {
            get
            {
                // Both a pending and a failed sync count as not synced; IsSyncFailed below singles
                // out the failed case.
                switch (TimeEntry.SyncStatus)
                {
                    case SyncStatus.SyncNeeded:
                    case SyncStatus.SyncFailed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsSyncFailed => TimeEntry.SyncStatus == SyncStatus.SyncFailed;
        public bool IsLocked => false;

        // Block Properties
        public bool IsRunning => TimeEntry.IsRunning;
        public double Bottom => VerticalOffset + Height;
        /// <summary>
        /// The null-conditional chain makes this false, not an exception, when there are no
        /// invitees.
        /// </summary>
        public bool HasInvitees => TimeEntry?.Invitees?.Count > 0;
        public string InviteesTooltip => TimeEntry?.Invitees?.FormatUserNames();
        public bool HideStartAndEndTimes => TimeEntry.Workspace?.HideStartEndTimes ?? false;

        public TimeEntryBlockViewModel(
            DateTime selectedDate,
            TimeEntry timeEntry,
            string color,
            DateTimeOffset start,
            DateTimeOffset? end,
            ITimeService timeService,
            TimeSpan duration,
            string startTimeString,
            string endTimeString,
            TimeEntryBlockViewModelCommands commands,
            Func<UpdateTimeEntryDto, TimeEntryChangeElement, Task> updateTimeEntry,
            int columnIndex,
            bool isOverlapping,
            bool areFavoritesAvailable,
            bool isSplitTimeEntryAvailable,
            double oneHourHeight,
            Preferences preferences)
        {
            this.selectedDate = selectedDate;
            TimeEntry = timeEntry;
            Color = color;
            Start = start;
            End = end;
            this.timeService = timeService;
            StartTimeString = startTimeString;
            EndTimeString = endTimeString;

            OpenEditDialog = commands.OpenEditDialog;
            RemoveTimeEntry = commands.RemoveTimeEntry;
            ContinueTimeEntry = commands.ContinueTimeEntry;
            StartTimeEntryFromEnd = commands.StartTimeEntryFromEnd;
            CreateTimeEntryFromEnd = commands.CreateTimeEntryFromEnd;
            SplitTimeEntry = commands.SplitTimeEntry;
            PinAsFavorite = commands.PinAsFavorite;
            CreateDesktopShortcut = commands.CreateDesktopShortcut;
            ChangeFirstTimeEntryStopCommand = commands.ChangeFirstTimeEntryStopCommand;
            ChangeLastTimeEntryStartCommand = commands.ChangeLastTimeEntryStartCommand;
            AcceptTimeEntrySuggestion = commands.AcceptTimeEntrySuggestion;
            DismissTimeEntrySuggestion = commands.DismissTimeEntrySuggestion;

            ColumnIndex = columnIndex;
            IsOverlapping = isOverlapping;
            AreFavoritesAvailable = areFavoritesAvailable;
            IsSplitTimeEntryAvailable = isSplitTimeEntryAvailable;
            OneHourHeight = oneHourHeight;

            this.preferences = preferences;
            this.updateTimeEntry = updateTimeEntry;

            // Tag names are copied once here, so later tag changes on the entry are not reflected
            // in this block.
            TagNames = timeEntry.Tags.Select(t => t.Name).ToImmutableList();

            Duration = new BehaviorRelay<TimeSpan>(duration);
            // A running entry has no end, so the current time stands in for it.
            IsEndedBeforeNow = (end ?? timeService.CurrentDateTime) <= timeService.CurrentDateTime;

            HeightObservable = this.WhenAnyValue(vm => vm.Height);

            // Only height changes made while dragging feed back into Duration; otherwise
            // setPosition setting Height would start a loop between height and duration.
            HeightObservable
                .Where(_ => IsDragged)
                .Select(height => getActualDuration(height, OneHourHeight))
                .Subscribe(c => Duration.Accept(c));

            // The tooltip shows the start and end implied by the current offset and duration, so
            // it refreshes on either change during a drag.
            Duration
                .CombineLatest(
                    this.WhenAnyValue(vm => vm.VerticalOffset),
                    (e, verticalOffset) => getTooltipText(e, verticalOffset, preferences.TimeOfDayFormat)
                )
                .Subscribe(text => TooltipText = text);

            // Outside a drag, a duration change repositions the block from its stored Start and
            // End rather than from the new value.
            Duration
                .Where(_ => !IsDragged)
                .Subscribe(_ => setPosition(Start, End ?? timeService.CurrentDateTime));

            DurationString =
                Duration.Select(i => i.ToFormattedString(preferences.DurationFormat));

            this.WhenAnyValue(vm => vm.IsDragged)
                .ToPropertyEx(this, vm => vm.IsTooltipVisible);

            // These must be set before setUpThumbsBehaviour, which reads both to decide which
            // edges can be resized.
            startedOnSelectedDate = timeEntry.Start.ToLocalTime().Date == selectedDate;
            endedOnSelectedDate = (end ?? timeService.CurrentDateTime).ToLocalTime().Date == selectedDate;
            IsSingleDayTimeEntry = startedOnSelectedDate && endedOnSelectedDate;

            setUpThumbsBehaviour();
        }

        private void setUpThumbsBehaviour()
        {
            var isPomodoroTimeEntry = TimeEntry.IsRunning && TimeEntry.IsPomodoroTimeEntry();
            // The top edge is a real start only when the entry began on this day, and a running
            // pomodoro entry keeps its start fixed.
            CanResizeOnTop = !isPomodoroTimeEntry && startedOnSelectedDate;

            var canResizeOnBottomObservable = this.WhenAnyValue(vm => vm.IsDragged)
                .Select(isDragged => !isDragged);

            // The bottom edge can be resized only on a stopped entry whose end falls on this day;
            // the drag state also feeds the combined stream.
            CanResizeOnBottom = this.WhenAnyValue(vm => vm.IsRunning)
                .CombineLatestWhere(canResizeOnBottomObservable)
                .Select(isRunning => !isRunning && endedOnSelectedDate);
        }

        private string getTooltipText(TimeSpan duration, double verticalOffset, TimeFormat timeFormat)
        {
            var actualStart = getActualStart(verticalOffset, OneHourHeight);
            var startString = actualStart.ToFormattedString(timeFormat.Format);
            var endString = (actualStart + duration).ToFormattedString(timeFormat.Format);
            return startString + " - " + endString;
        }

        /// <summary>
        /// Offset is the start's local time of day in pixels, height the absolute length in pixels;
        /// blocks shorter than BlockMinHeight are enlarged. If BlockMinHeight were 20 and the entry
        /// 8 pixels tall, the delta of 12 lifts a stopped block by 6, keeping it centred on its
        /// real time, while a running block is lifted by the full 12 so its bottom stays at now.
        /// The offset never goes above the top of the day.
        /// </summary>
        private void setPosition(DateTimeOffset start, DateTimeOffset end)
        {
            var height = TimeToHeightConversion.GetHeight(start.ToLocalTime().TimeOfDay, OneHourHeight);
            var duration = (end - start).Duration();
            var entryHeight = TimeToHeightConversion.GetHeight(duration, OneHourHeight);
            if (entryHeight < CalendarUiConstants.BlockMinHeight)
            {
                var deltaHeight = CalendarUiConstants.BlockMinHeight - entryHeight;
                if (IsRunning) height -= deltaHeight;
                else height -= (deltaHeight / 2);
                height = Math.Max(0, height);
                entryHeight = CalendarUiConstants.BlockMinHeight;
            }
            VerticalOffset = height;
            Height = entryHeight;
        }

        public void SaveDurationChange(TimeEntryChangeElement element)
        {
            // The top of the block gives the new start; for an entry begun on an earlier day the
            // real start is kept.
            var actualStart = getActualStart(VerticalOffset, OneHourHeight);

            // A null duration keeps a running entry running. Only its start is changed. A resize
            // has set Duration from the new height while dragged; a move keeps the entry's own.
            TimeSpan? actualDuration =
                IsRunning ? null : Duration.Value;

            // The start is rounded down to the minute, and the cast to long drops any fraction of
            // a second from the duration.
            var dto = new UpdateTimeEntryDto(
                TimeEntryId,
                Description,
                actualStart.RoundDownToMinute(),
                (long?) actualDuration?.TotalSeconds,
                TimeEntry.WorkspaceId,
                TimeEntry.ProjectId,
                TimeEntry.TaskId,
                IsBillable,
                TimeEntry.TagsIds.ToArray(),
                TimeEntry.SharedWithServerUserIds.ToArray());
            updateTimeEntry(dto, element);
        }

        /// <summary>
        /// A block for an entry that began on an earlier day is drawn from midnight, so its offset
        /// says nothing about the start and the real start is returned. Otherwise the offset is
        /// read as a time of day and applied to Start's date.
        /// </summary>
        private DateTimeOffset getActualStart(double verticalOffset, double oneHourHeight)
        {
            if (!startedOnSelectedDate) {
                return TimeEntry.Start;
            }
            var duration = TimeToHeightConversion.GetDuration(verticalOffset, oneHourHeight);
            return Start.WithLocalTime(duration);
        }

        /// <summary>
        /// Height covers only the part of the entry drawn on this day, so the hidden parts are
        /// added back for stopped entries. Started at 22:00 the day before and drawn 0:00–1:30, it
        /// gains the two hours before midnight: 1:30 + 2:00 = 3:30. Started at 22:00 with 4 hours
        /// in all, it has 2 hours through this day and gains the other 2 after midnight.
        /// </summary>
        private TimeSpan getActualDuration(double height, double oneHourHeight)
        {
            var snappedDuration = getSnappedDuration(height, oneHourHeight);
            if (IsRunning) return snappedDuration;

            if (!startedOnSelectedDate)
            {
                snappedDuration += (selectedDate - TimeEntry.Start);
            }
            else if (!endedOnSelectedDate)
            {
                // Reads Duration.Value, so a stopped entry reaching this branch must carry a
                // duration.
                var totalDuration = TimeSpan.FromSeconds(TimeEntry.Duration.Value);
                var timeThroughSelectedDate = selectedDate.AddDays(1) - TimeEntry.Start;
                snappedDuration += (totalDuration - timeThroughSelectedDate);
            }

            return snappedDuration;
        }

        /// <summary>
        /// Intervals overlap when each starts before the other stops, so blocks that only touch end
        /// to start do not overlap; a running entry is treated as stopping now. An entry never
        /// overlaps itself.
        /// </summary>
        public bool IsOverlappingWith(TimeEntryBlockViewModel block)
        {
            if (TimeEntryId == block.TimeEntryId)
                return false;

            var blockStop = block.End ?? timeService.CurrentDateTime;
            var thisStop = End ?? timeService.CurrentDateTime;
            return Start < blockStop && block.Start < thisStop;
        }

        public void TopResize(double verticalChange)
        {
            //Here we negate the change since dragging up would actually increase the height
            var snappedHeight = getSnappedHeight(-verticalChange);

            // The difference between old and new height moves the top edge while the bottom stays
            // put. With Height 60, dragging up 15 pixels gives a snapped height of 75, a change of
            // -15, and the offset moves 15 pixels up.
            verticalChange = Height - snappedHeight;
            var newVerticalOffset = VerticalOffset + verticalChange;
            var bottom = Bottom;
            // The top cannot move above midnight or below the bottom edge, and the height is
            // capped at one full day.
            VerticalOffset = newVerticalOffset.Clamp(0, bottom);
            Height = (bottom - VerticalOffset).Clamp(0, 24 * OneHourHeight);
        }

        public void BottomResize(double verticalChange)
        {
            var snappedHeight = getSnappedHeight(verticalChange);
            Height = snappedHeight.Clamp(0, 24 * OneHourHeight);
        }

        public void DragMove(double verticalOffset)
        {
            // The clamp keeps the whole block inside the day before the offset is snapped.
            verticalOffset = verticalOffset.Clamp(0, 24 * OneHourHeight - Height);
            VerticalOffset = getSnappedVerticalOffset(verticalOffset);
        }

        /// <summary>
        /// Uses the duration snap setting; the default SnapTime value means no snapping, and the
        /// raw height is returned.
        /// </summary>
        private double getSnappedHeight(double verticalChange)
        {
            var height = Height + verticalChange;

            var snapTime = preferences.CalendarSnapDuration;

            if (snapTime == default(SnapTime))
                return height;

            var duration = getSnappedDuration(height, OneHourHeight);
            return TimeToHeightConversion.GetHeight(duration, OneHourHeight);
        }

        /// <summary>
        /// Snaps the block's top to the start-location setting, which is separate from the duration
        /// snap. With OneHourHeight 60 and offset 127, the time is about 2:07; if the setting gives
        /// 15 minutes, it rounds to 2:00 and the offset becomes 120.
        /// </summary>
        private double getSnappedVerticalOffset(double verticalOffset)
        {
            var snapTime = preferences.CalendarSnapInitialLocation;

            if (snapTime == default(SnapTime))
                return verticalOffset;

            var roundMinutes = snapTime.ToMinutes();

            var verticalOffsetAsTimeSpan = TimeSpan.FromHours(verticalOffset / OneHourHeight);
            return verticalOffsetAsTimeSpan.RoundToNearestMinutes(roundMinutes).TotalHours * OneHourHeight;
        }

        /// <summary>
        /// Shared by height snapping and by Duration updates during a drag, so the tooltip, the
        /// saved value and the drawn block use the same rounding.
        /// </summary>
        private TimeSpan getSnappedDuration(double height, double oneHourHeight)
        {
            var duration = TimeToHeightConversion.GetDuration(height, oneHourHeight);
            var snapTime = preferences.CalendarSnapDuration;

            if (snapTime == default(SnapTime))
                return duration;

            var roundMinutes = snapTime.ToMinutes();
            return duration.RoundToNearestMinutes(roundMinutes);
        }

        /// <summary>
        /// Two blocks are equal when everything they show and where they sit match, so a block
        /// rebuilt for the same entry with unchanged data compares equal to the old one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this) return true;
            if (!(obj is TimeEntryBlockViewModel vm)) return false;
            return TimeEntryId == vm.TimeEntryId
                && TimeEntry.ProjectId == vm.TimeEntry.ProjectId
                && TimeEntry.Project?.ClientId == vm.TimeEntry.Project?.ClientId
                && TimeEntry.Project?.Name == vm.TimeEntry.Project?.Name
                && TimeEntry.Project?.Color == vm.TimeEntry.Project?.Color
                && TimeEntry.TaskId == vm.TimeEntry.TaskId
                && Description == vm.Description
                && TagCollectionEqualityComparer.Instance.Equals(TimeEntry.Tags, vm.TimeEntry.Tags)
                && IsBillable == vm.IsBillable
                && Start == vm.Start
                && End == vm.End
                && StartTimeString == vm.StartTimeString
                && EndTimeString == vm.EndTimeString
                && ColumnIndex == vm.ColumnIndex
                && IsOverlapping == vm.IsOverlapping
                && IsNotSynced == vm.IsNotSynced
                && IsSyncFailed == vm.IsSyncFailed
                && IsLocked == vm.IsLocked
                && OneHourHeight == vm.OneHourHeight
                && HideStartAndEndTimes == vm.HideStartAndEndTimes;
        }

        /// <summary>
        /// Combines the same values that Equals compares, so equal blocks always share a hash code;
        /// tags are hashed with the same comparer Equals uses.
        /// </summary>
        public override int GetHashCode()
            => default(HashCode)
                .Combine(
                    TimeEntryId,
                    TimeEntry.ProjectId,
                    TimeEntry.Project?.ClientId,
                    TimeEntry.Project?.Name,
                    TimeEntry.Project?.Color,
                    TimeEntry.TaskId,
                    Description,
                    TagCollectionEqualityComparer.Instance.GetHashCode(TimeEntry.Tags),
                    IsBillable,
                    Start,
                    End,
                    StartTimeString,
                    EndTimeString,
                    ColumnIndex,
                    IsOverlapping,
                    IsNotSynced,
                    IsSyncFailed,
                    IsLocked,
                    OneHourHeight,
                    HideStartAndEndTimes
                );
    }
}
