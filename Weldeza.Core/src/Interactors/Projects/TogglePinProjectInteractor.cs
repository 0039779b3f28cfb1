/*
 * Flips the pinned state of one project in the local database, tracks the value the toggle query
 * returns, and forces a full sync. The three steps run in order, and the awaited toggle must
 * succeed before anything is tracked or synced.
 */
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Interactors.Projects
{
    internal class TogglePinProjectInteractor : InteractorBase<Task>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly long projectId;

        public TogglePinProjectInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            long projectId)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.projectId = projectId;
        }

        protected override async Task ExecuteInteractor()
        {
            var isPinned = await databaseQueryFactory.Projects.TogglePin(projectId).Execute();
            // The event carries the toggle query's returned value, not a value read before the
            // flip.
            analyticsService.Track(new ProjectPinToggledEvent(isPinned));
            // Requested on every successful toggle, because there is no result here that could
            // skip it.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
        }
    }
}
