/*
 * Inserts a goal built from the DTO into the local database and returns what the query yields.
 * When that is a goal, a creation event is tracked and a full sync is forced; a null result goes
 * back to the caller with neither side effect.
 */
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Goals
{
    internal sealed class CreateGoalInteractor : InteractorBase<Task<Goal>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly CreateGoalDto goalDto;

        public CreateGoalInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            CreateGoalDto goalDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.goalDto = goalDto;
        }

        protected override async Task<Goal> ExecuteInteractor()
        {
            var goal = await databaseQueryFactory.Goals.Create(goalDto).Execute();

            if (goal != null)
            {
                // The event's platform argument is a fixed literal, not a value read from platform
                // info.
                analyticsService.Track(new GoalCreatedEvent("windows"));
                // Sync is requested after tracking and after the awaited insert, so the new row is
                // already stored.
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            }

            return goal;
        }
    }
}
