/*
 * Deletes the entities of type T with the given ids from the local database, optionally tracks an
 * analytics event, and then forces a full sync. The idType tells the delete query which kind of id
 * the array holds. Steps run in order, so a failed delete throws before anything is tracked or
 * synced.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors.Entities
{
    internal class DeleteEntitiesByIdsInteractor<T> : InteractorBase<Task>
        where T : IServerEntity
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly long[] ids;
        private readonly EntityIdType idType;
        private readonly IAnalyticsEvent analyticsEvent;

        public DeleteEntitiesByIdsInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            long[] ids,
            EntityIdType idType,
            IAnalyticsEvent analyticsEvent)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.ids = ids;
            this.idType = idType;
            this.syncManager = syncManager;
            this.analyticsEvent = analyticsEvent;
            this.analyticsService = analyticsService;
        }


        /// <summary>
        /// The full sync is requested after the local delete.
        /// </summary>
        protected override async  Task ExecuteInteractor()
        {
            await databaseQueryFactory.Entities.DeleteByIds<T>(ids, idType).Execute();
            reportAnalyticsEvents();
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
        }

        private void reportAnalyticsEvents()
        {
            // The analytics event is optional. With null, nothing is tracked, but the delete and
            // the sync still happen.
            if (analyticsEvent == null) return;
            analyticsService.Track(analyticsEvent);
        }
    }
}
