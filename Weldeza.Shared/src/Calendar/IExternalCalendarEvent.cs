/*
 * Read-only shape of one external calendar event, tied to its calendar through CalendarId, with a
 * start, an end and colour strings.
 */
using System;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Shared.Models.Calendar;

public interface IExternalCalendarEvent
{
    long Id { get; }
    long CalendarId { get; }
    string HtmlLink { get; }
    string Title { get; }
    DateTimeOffset StartTime { get; }
    DateTimeOffset EndTime { get; }
    string BackgroundColor { get; }
    string ForegroundColor { get; }
}
