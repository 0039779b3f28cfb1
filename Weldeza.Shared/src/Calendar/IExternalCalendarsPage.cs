/*
 * One page of external calendars, plus the token that names the next page.
 */
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Calendar;

public interface IExternalCalendarsPage
{
    public List<IExternalCalendar> Calendars { get;  }

    public string NextPageToken { get; }
}
