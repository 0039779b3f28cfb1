/*
 * Deletes all timeline activity, first on the server through the API and then in the local
 * database. It turns any exception into a failed Result instead of throwing.
 */
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Networking;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimelineEvents
{
    public class DeleteAllTimelineDataInteractor : InteractorBase<Task<Result<Unit, DeleteAllTimelineDataFailure>>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IWeldezaApi api;

        public DeleteAllTimelineDataInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IWeldezaApi api)
            : base(log)
        {
            this.api = api;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        protected override async Task<Result<Unit, DeleteAllTimelineDataFailure>> ExecuteInteractor()
        {
            try
            {
                // Order matters: local events are removed only after the server delete completes,
                // so a server failure leaves the local data intact.
                await api.TimelineActivity.DeleteAll();
                await databaseQueryFactory.TimelineEvents.DeleteAll().Execute();

                return Unit.Default;
            }
            catch
            {
                // This catches every exception, including one from the local delete after the
                // server delete succeeded. In that case the server is already cleared even though
                // ErrorDeletingDataInCloud is reported.
                return Result<Unit, DeleteAllTimelineDataFailure>.WithFailure(DeleteAllTimelineDataFailure.ErrorDeletingDataInCloud);
            }
        }
    }
}
