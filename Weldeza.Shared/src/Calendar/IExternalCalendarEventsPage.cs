/*
 * One page of external calendar events, plus the token that names the next page.
 */
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Calendar;

public interface IExternalCalendarEventsPage
{
    public List<IExternalCalendarEvent> Events { get;  }

    public string NextPageToken { get; }
}
