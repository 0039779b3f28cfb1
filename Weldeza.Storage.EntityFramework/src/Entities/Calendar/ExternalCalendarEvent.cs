/*
 * Entity for a single event from an external calendar: its title, link, display colors, and start
 * and end times with offsets. CalendarId links it to its calendar.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.Calendar
{
    internal class ExternalCalendarEvent
    {
        [Key]
        public long Id { get; set; }
        public string Title { get; set; }
        public string HtmlLink { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public long CalendarId { get; set; }
        public ExternalCalendar Calendar { get; set; }
    }
}
