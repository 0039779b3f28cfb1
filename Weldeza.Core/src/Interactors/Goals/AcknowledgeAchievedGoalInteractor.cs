/*
 * Acknowledges the achieved goal with the given id in the local database, then requests a full
 * sync with a data-change origin. The write is awaited first, so if it throws no sync is
 * requested.
 */
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Goals
{
    internal sealed class AcknowledgeAchievedGoalInteractor : InteractorBase<Task>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly long goalId;

        public AcknowledgeAchievedGoalInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            long goalId)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.goalId = goalId;
        }

        protected override async Task ExecuteInteractor()
        {
            await databaseQueryFactory.Goals.AcknowledgeAchievedGoal(goalId).Execute();
            // Runs on every successful write, because the acknowledge query returns no value to
            // check.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
        }
    }
}
