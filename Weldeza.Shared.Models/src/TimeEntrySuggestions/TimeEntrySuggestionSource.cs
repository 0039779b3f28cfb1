/*
 * Says where a time entry suggestion comes from: an external calendar event, the timeline or a
 * shared entry.
 */
namespace Weldeza.Shared.Models.TimeEntrySuggestions
{
    public enum TimeEntrySuggestionSource
    {
        ExternalCalendarEvent,
        TimelineEvent,
        SharedTimeEntry
    }
}
