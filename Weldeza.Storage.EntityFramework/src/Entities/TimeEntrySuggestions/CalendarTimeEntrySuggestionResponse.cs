/*
 * Records whether a time entry suggestion based on a calendar was accepted, along with the
 * suggestion's title, start time and duration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.TimeEntrySuggestions
{
    internal class CalendarTimeEntrySuggestionResponse
    {
        [Key]
        public long Id { get; set; }
        public bool Accepted { get; set; }
        public string Title { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public long Duration { get; set; }
    }
}
