/*
 * Applies a time entry context to a time entry through the storage layer's ApplyTimeEntryContext
 * query and returns the entry that query produces. The interactor keeps no state beyond its
 * constructor arguments, so each instance carries out one application when it is executed.
 */
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Interfaces;

namespace Weldeza.Core.Interactors
{
    internal sealed class ApplyTimeEntryContextInteractor : InteractorBase<Task<TimeEntry>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        /// <summary>
        /// Nullable, and passed to the query unchanged, so how a missing id is handled is left to
        /// that query.
        /// </summary>
        private readonly long? timeEntryId;
        private readonly ITimeEntryContext timeEntryContext;
            
        public ApplyTimeEntryContextInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            long? timeEntryId,
            ITimeEntryContext timeEntryContext)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;

            this.timeEntryId = timeEntryId;
            this.timeEntryContext = timeEntryContext;
        }

        /// <summary>
        /// A null from the query is returned as null, so callers must check the result before using
        /// it.
        /// </summary>
        protected override async Task<TimeEntry> ExecuteInteractor()
        {
            var timeEntry = await databaseQueryFactory.TimeEntries
                .ApplyTimeEntryContext(timeEntryId, timeEntryContext)
                .Execute();
            
            if(timeEntry == null)
                return null;
                
            return timeEntry;
        }
    }
}
