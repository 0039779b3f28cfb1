/*
 * Returns the web app URL for the calendar settings destination straight from the API client;
 * there is no caching or error handling, so any exception from GetUrl reaches the caller.
 */
using System.Threading.Tasks;
using Weldeza.Networking;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors.ExternalCalendar
{
    internal class GetExternalCalendarUrlInteractor : InteractorBase<Task<string>>
    {
        private readonly IWeldezaApi weldezaApi;

        public GetExternalCalendarUrlInteractor(ILog log, IWeldezaApi weldezaApi)
            : base(log)
        {
            this.weldezaApi = weldezaApi;
        }

        protected override async Task<string> ExecuteInteractor()
        {
            return await weldezaApi.WebApp.GetUrl(WebAppDestination.CalendarSettings);
        }
    }
}
