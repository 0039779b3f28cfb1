/*
 * Resolves an authenticated web app URL for the given destination and records that an external
 * link was followed from the given element. Failures are absorbed: the exception goes to analytics
 * and null is returned, so callers must handle a null URL.
 */
using System;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Networking.ApiClients;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using System.Threading.Tasks;

namespace Weldeza.Core.Interactors.Misc
{
    public class GetAuthenticatedWebappLinkInteractor : InteractorBase<Task<string>>
    {
        private readonly IWebAppApi webAppApi;
        private readonly IAnalyticsService analyticsService;
        private readonly WebAppDestination link;
        private readonly ExternalLinkElement externalLinkElement;

        public GetAuthenticatedWebappLinkInteractor(ILog log, IWebAppApi webAppApi, IAnalyticsService analyticsService, WebAppDestination link, ExternalLinkElement externalLinkElement)
            : base(log)
        {
            this.webAppApi = webAppApi;
            this.analyticsService = analyticsService;
            this.link = link;
            this.externalLinkElement = externalLinkElement;
        }

        protected override async Task<string> ExecuteInteractor()
        {
            try
            {
                // Tracked before the request, so the follow event is recorded even when GetUrl
                // fails.
                analyticsService.Track(new ExternalLinkFollowedEvent(externalLinkElement));
                return await webAppApi.GetUrl(link);
            }
            catch (Exception ex)
            {
                // Every exception type ends here, including cancellation; the caller sees only
                // null.
                analyticsService.Track(ex);
                return null;
            }
        }
    }
}
