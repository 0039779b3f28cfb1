/*
 * Applies one update to a group of time entries through the UpdateGroup query and returns the
 * entries it gives back. After the write it tracks a single update event flagged as a group
 * change, then forces a full sync. The result is never checked for null, so analytics and sync run
 * whenever the query completes without throwing.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class UpdateTimeEntryGroupInteractor : InteractorBase<Task<IList<TimeEntry>>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly UpdateTimeEntryGroupDto timeEntryGroupDto;
        /// <summary>
        /// Origin and element only feed the analytics event: where the change came from and which
        /// field changed. Neither is passed to the query.
        /// </summary>
        private readonly TimeEntryChangeOrigin origin;
        private readonly TimeEntryChangeElement element;

        public UpdateTimeEntryGroupInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            UpdateTimeEntryGroupDto timeEntryGroupDto,
            TimeEntryChangeOrigin origin,
            TimeEntryChangeElement element)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.timeEntryGroupDto = timeEntryGroupDto;
            this.origin = origin;
            this.element = element;
        }

        protected override async Task<IList<TimeEntry>> ExecuteInteractor()
        {
            var timeEntries = await databaseQueryFactory.TimeEntries.UpdateGroup(timeEntryGroupDto).Execute();
            reportAnalyticsEvents();

            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return timeEntries;
        }

        private void reportAnalyticsEvents()
        {
            // Fixed to Stopped for every group event, whatever state the updated entries are in.
            var mappedTimeEntryMode = TimeEntryMode.Stopped;

            // One event covers the whole group, and SharedWithCount stays null, so group events
            // carry no sharing count.
            var analyticsEvent = new UpdateTimeEntryEvent(
                origin,
                element,
                mappedTimeEntryMode,
                IsGroup: true,
                SharedWithCount: null);

            analyticsService.Track(analyticsEvent);
        }
    }
}
