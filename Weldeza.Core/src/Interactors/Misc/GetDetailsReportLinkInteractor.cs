/*
 * Builds a detailed reports URL synchronously from the workspace, date range, billable flag and
 * project and tag id filters stored at construction, after tracking an external-link-followed
 * event. Unlike the authenticated link interactor, nothing is awaited and no exception is caught.
 */
using System;
using System.Collections.Generic;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Networking.ApiClients;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors.Misc
{
    internal class GetDetailsReportLinkInteractor : InteractorBase<string>
    {
        private readonly IWebAppApi webAppApi;
        private readonly IAnalyticsService analyticsService;
        private readonly ExternalLinkElement externalLinkElement;
        private readonly long workspaceId;
        private readonly DateTime from;
        private readonly DateTime to;
        private readonly bool? billable;
        /// <summary>
        /// The id sequences are stored as passed and are not enumerated in this class;
        /// GetDetailedReportsUrl receives the same sequence objects.
        /// </summary>
        private readonly IEnumerable<long> projectsIds;
        private readonly IEnumerable<long> tagsIds;

        public GetDetailsReportLinkInteractor(ILog log, IWebAppApi webAppApi, IAnalyticsService analyticsService, ExternalLinkElement externalLinkElement, long workspaceId, DateTime from, DateTime to, bool? billable, IEnumerable<long> projectsIds, IEnumerable<long> tagsIds)
            : base(log)
        {
            this.webAppApi = webAppApi;
            this.analyticsService = analyticsService;
            this.externalLinkElement = externalLinkElement;
            this.workspaceId = workspaceId;
            this.from = from;
            this.to = to;
            this.billable = billable;
            this.projectsIds = projectsIds;
            this.tagsIds = tagsIds;
        }

        protected override string ExecuteInteractor()
        {
            // Tracking comes first, so an exception from GetDetailedReportsUrl still leaves the
            // event recorded.
            analyticsService.Track(new ExternalLinkFollowedEvent(externalLinkElement));
            return webAppApi.GetDetailedReportsUrl(workspaceId, from, to, billable, projectsIds, tagsIds);
        }
    }
}
