/*
 * Applies the DTO's changes to a stored goal and returns the updated goal. A null result from the
 * update query is returned at once with no sync; otherwise a full sync is forced before returning.
 */
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Goals
{
    internal sealed class UpdateGoalInteractor : InteractorBase<Task<Goal>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly UpdateGoalDto goalDto;

        public UpdateGoalInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            UpdateGoalDto goalDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.goalDto = goalDto;
        }

        protected override async Task<Goal> ExecuteInteractor()
        {
            var goal = await databaseQueryFactory.Goals.Update(goalDto).Execute();

            // Null is passed through as the result, so callers must handle it; no sync is
            // requested in that case.
            if (goal == null)
                return null;
            
            // Reached only with a non-null goal, after the awaited update.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return goal;
        }
    }
}
