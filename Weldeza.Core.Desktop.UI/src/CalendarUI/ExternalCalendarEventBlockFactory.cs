/*
 * Builds the view models for external calendar event blocks drawn on one selected day. The record
 * holds the settings that every block shares: hour height, time service, preferences and both
 * commands. Create therefore needs only the event, the day and the layout slot, and it passes
 * everything on to the view model constructor.
 */
using Weldeza.Core.Desktop.UI.Transformations;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Extensions;
using System;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public record ExternalCalendarEventBlockFactory(
        double OneHourHeight,
        ITimeService TimeService,
        Preferences Preferences,
        RelayCommand<ExternalCalendarEventBlockViewModel> StartTimeEntryFromEndCommand,
        RelayCommand<ExternalCalendarEventBlockViewModel> CreateTimeEntryFromEndCommand)
    {
        public ExternalCalendarEventBlockViewModel Create(
            ExternalCalendarEvent calendarEvent,
            DateTime selectedDate,
            bool isOverlapping = false,
            int columnIndex = 0)
        {
            // Bounds the block to the span from selectedDate to the next midnight. For example, an
            // event running from 22:00 the day before until 01:00 is drawn from 00:00 to 01:00.
            var start = calendarEvent.StartTime.Max(selectedDate);
            var end = calendarEvent.EndTime.Min(selectedDate.AddDays(1));
            // The labels use the event's own unclipped times, so a clipped block still shows when
            // the event really starts and ends.
            var startTimeString = calendarEvent.StartTime.ToLocalTime().ToFormattedString(Preferences.TimeOfDayFormat.Format);
            var endTimeString = calendarEvent.EndTime.ToLocalTime().ToFormattedString(Preferences.TimeOfDayFormat.Format);
            return new ExternalCalendarEventBlockViewModel(
                calendarEvent,
                calendarEvent.BackgroundColor,
                calendarEvent.ForegroundColor,
                start,
                end,
                TimeService,
                startTimeString,
                endTimeString,
                columnIndex,
                isOverlapping,
                OneHourHeight,
                Preferences,
                StartTimeEntryFromEndCommand,
                CreateTimeEntryFromEndCommand);
        }
    }
}
