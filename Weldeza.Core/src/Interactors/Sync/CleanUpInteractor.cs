/*
 * Runs the sync clean-up database query; if it throws, Error is set to DatabaseError and the same
 * exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    internal class CleanUpInteractor : InteractorBase<Task>, IErrorAwareSyncInteractor
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public SyncErrorType? Error { get; private set; }

        public CleanUpInteractor(ILog log, IDatabaseQueryFactory databaseQueryFactory) : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
        }

        protected override async Task ExecuteInteractor()
        {
            try
            {
                await databaseQueryFactory.Sync.CleanUp().Execute();
            }
            catch
            {
                // Error stays null after a successful run, so a caller can read it after a failure
                // to learn which kind of sync step failed.
                Error = SyncErrorType.DatabaseError;
                throw;
            }
        }
    }
}
