/*
 * Holds the data and layout of one external calendar event drawn as a block in the day view. The
 * constructor stores its inputs, builds the tooltip from the stored time labels, and then computes
 * VerticalOffset and Height from the block times and OneHourHeight. HeightObservable lets views
 * follow later changes to Height. Equality looks only at the event identity, the times, the labels
 * and the slot, so two blocks built for the same event and position compare equal.
 */
using ReactiveUI.Fody.Helpers;
using System;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Extensions;
using System.Text;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public class ExternalCalendarEventBlockViewModel : ReactiveObject
    {
        private readonly ITimeService timeService;

        public ExternalCalendarEvent Event { get; }
        public string ForegroundColor { get; }
        public string BackgroundColor { get; }
        public DateTimeOffset StartTime { get; }
        public DateTimeOffset EndTime { get; }
        public string StartTimeString { get; }
        public string EndTimeString { get; }
        public int ColumnIndex { get; }
        public bool IsOverlapping { get; }
        public double OneHourHeight { get; }

        /// <summary>
        /// Reactive properties raise change notifications when set, so bound views move or resize
        /// the block.
        /// </summary>
        [Reactive]
        public double VerticalOffset { get; set; }

        [Reactive]
        public double Height { get; set; }

        [Reactive]
        public string TooltipText { get; private set; }

        public IObservable<double> HeightObservable { get; }

        public RelayCommand<ExternalCalendarEventBlockViewModel> StartTimeEntry { get; }

        public RelayCommand<ExternalCalendarEventBlockViewModel> CreateTimeEntry { get; }

        public ExternalCalendarEventBlockViewModel(ExternalCalendarEvent calendarEvent, 
            string backgroundColor, 
            string foregroundColor, 
            DateTimeOffset startTime, 
            DateTimeOffset endTime, 
            ITimeService timeService, 
            string startTimeString, 
            string endTimeString,
            int columnIndex, 
            bool isOverlapping,
            double oneHourHeight,
            Preferences preferences,
            RelayCommand<ExternalCalendarEventBlockViewModel> startTimeEntryFromCalendarEventCommand,
            RelayCommand<ExternalCalendarEventBlockViewModel> createTimeEntryFromCalendarEventCommand)
        {
            this.timeService = timeService;
            Event = calendarEvent;
            BackgroundColor = backgroundColor;
            ForegroundColor = foregroundColor;
            StartTime = startTime;
            EndTime = endTime;
            StartTimeString = startTimeString;
            EndTimeString = endTimeString;
            ColumnIndex = columnIndex;
            IsOverlapping = isOverlapping;
            OneHourHeight = oneHourHeight;
            StartTimeEntry = startTimeEntryFromCalendarEventCommand;
            CreateTimeEntry = createTimeEntryFromCalendarEventCommand;
            // WhenAnyValue emits the current Height and then every later change to it.
            HeightObservable = this.WhenAnyValue(vm => vm.Height);


            // This must come after StartTimeString and EndTimeString are assigned, because the
            // tooltip reads them. setPosition likewise needs OneHourHeight to be set first.
            TooltipText = getTooltipText(calendarEvent, preferences.DateFormat);
            
            setPosition(startTime, endTime);
        }

        private string getTooltipText(ExternalCalendarEvent calendarEvent, DateFormat dateFormat)
        {
            var startLabel = StartTimeString;
            var endLabel = EndTimeString;

            // Each Date is taken in that value's own offset. Only when start and end fall on
            // different dates are day strings, relative to today, put in front of the two time
            // labels.
            var startDate = calendarEvent.StartTime.Date;
            var endDate = calendarEvent.EndTime.Date;
            if (startDate != endDate)
            {
                var today = this.timeService.CurrentDateTime.DateTime;
                startLabel = startDate.ToFormattedDayString(today, dateFormat) + " " + startLabel;
                endLabel = endDate.ToFormattedDayString(today, dateFormat) + " " + endLabel;
            }

            // Produces three lines: the title, the email of the event's calendar integration and
            // the time range. AppendLine leaves a trailing newline.
            return new StringBuilder()
                .AppendLine(calendarEvent.Title)
                .AppendLine(calendarEvent.Calendar.Integration.Email)
                .AppendLine($"{startLabel} - {endLabel}")
                .ToString();
        }

        private void setPosition(DateTimeOffset start, DateTimeOffset end)
        {
            // The top comes from the local time of day of the possibly clipped start. Duration
            // keeps the length non-negative even if end comes before start.
            var top = TimeToHeightConversion.GetHeight(start.ToLocalTime().TimeOfDay, OneHourHeight);
            var eventDuration = (end - start).Duration();
            var height = TimeToHeightConversion.GetHeight(eventDuration, OneHourHeight);

            // A short block is grown to the minimum height and moved up by half the added height,
            // so it stays centred on its real span. For example, a block 10 high with a minimum of
            // 20 moves up by 5. The top is then clamped at 0 so the block never starts above the
            // grid.
            if (height < CalendarUiConstants.BlockMinHeight)
            {
                var extra = CalendarUiConstants.BlockMinHeight - height;
                top -= extra / 2;
                top = Math.Max(0, top);
                height = CalendarUiConstants.BlockMinHeight;
            }

            VerticalOffset = top;
            Height = height;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            if (!(obj is ExternalCalendarEventBlockViewModel other))
                return false;

            // Colors, tooltip, commands and the reactive VerticalOffset and Height are not
            // compared.
            return Event.Id == other.Event.Id
                   && Event.Title == other.Event.Title
                   && StartTime == other.StartTime
                   && EndTime == other.EndTime
                   && StartTimeString == other.StartTimeString
                   && EndTimeString == other.EndTimeString
                   && ColumnIndex == other.ColumnIndex
                   && IsOverlapping == other.IsOverlapping
                   && OneHourHeight == other.OneHourHeight;
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares, so blocks that are equal get equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode() =>
            default(HashCode)
                .Combine(
                    Event.Id,
                    Event.Title,
                    StartTime,
                    EndTime,
                    StartTimeString,
                    EndTimeString,
                    ColumnIndex,
                    IsOverlapping,
                    OneHourHeight);
    }
}
