using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Networking.ApiClients
{
    public interface IExternalCalendarsApi
    {
        Task<List<IExternalCalendarIntegration>> GetIntegrations();

        /// <summary>
        /// Has the server fetch the integration's calendars from its provider.
        /// </summary>
        Task<IFetchedCalendars> UpdateCalendars(long integrationId);

        Task<IExternalCalendarsPage> GetCalendars();

        /// <summary>
        /// Has the server fetch the events of the selected calendars.
        /// </summary>
        Task<IFetchedEvents> UpdateEvents();

        /// <summary>
        /// One page of events between the two dates; a blank NextPageToken ends the list.
        /// </summary>
        Task<IExternalCalendarEventsPage> GetEvents(DateTimeOffset start, DateTimeOffset end, string nextPageToken);
    }
}
