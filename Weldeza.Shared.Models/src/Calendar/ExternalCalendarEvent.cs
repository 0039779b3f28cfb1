/*
 * Holds one external calendar event. It records its calendar by id and as an object, plus a link,
 * a title, start and end times with offsets, and background and foreground colors. All values are
 * set only at initialization.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Shared.Models.Calendar
{
    public class ExternalCalendarEvent : IExternalCalendarEvent
    {
        public long Id { get; init; }

        public long CalendarId { get; init; }

        public ExternalCalendar Calendar { get; init; }

        public string HtmlLink { get; init; }

        public string Title { get; init; }

        public DateTimeOffset StartTime { get; init; }

        public DateTimeOffset EndTime { get; init; }

        public string BackgroundColor { get; init; }

        public string ForegroundColor { get; init; }
    }
}
