using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class ExternalCalendarsApi : IExternalCalendarsApi
    {
        private readonly ApiClient client;

        public ExternalCalendarsApi(ApiClient client)
        {
            this.client = client;
        }

        public async Task<List<IExternalCalendarIntegration>> GetIntegrations()
            => await client.Send<List<IExternalCalendarIntegration>>(HttpMethod.Get, "integrations/calendar/integrations") ?? new List<IExternalCalendarIntegration>();

        public Task<IFetchedCalendars> UpdateCalendars(long integrationId)
            => client.Send<IFetchedCalendars>(HttpMethod.Post, $"integrations/calendar/integrations/{integrationId}/fetch");

        public Task<IExternalCalendarsPage> GetCalendars()
            => client.Send<IExternalCalendarsPage>(HttpMethod.Get, "integrations/calendar/calendars");

        public Task<IFetchedEvents> UpdateEvents()
            => client.Send<IFetchedEvents>(HttpMethod.Post, "integrations/calendar/events/fetch");

        public Task<IExternalCalendarEventsPage> GetEvents(DateTimeOffset start, DateTimeOffset end, string nextPageToken)
        {
            var path = $"integrations/calendar/events?start_date={Uri.EscapeDataString(start.ToString("o"))}&end_date={Uri.EscapeDataString(end.ToString("o"))}";
            if (!string.IsNullOrWhiteSpace(nextPageToken))
                path += $"&next_page_token={Uri.EscapeDataString(nextPageToken)}";
            return client.Send<IExternalCalendarEventsPage>(HttpMethod.Get, path);
        }
    }
}
