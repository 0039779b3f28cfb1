using System;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.Exceptions;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    internal class PushDataInteractor : InteractorBase<Task>, IErrorAwareSyncInteractor
    {
        private readonly ISyncApi syncApi;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAppDataSource appDataSource;

        public SyncErrorType? Error { get; private set; }

        public PushDataInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService,
            IInteractorFactory interactorFactory,
            ISyncApi syncApi,
            IAppDataSource appDataSource)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.analyticsService = analyticsService;
            this.interactorFactory = interactorFactory;
            this.syncApi = syncApi;
            this.appDataSource = appDataSource;
        }

        /// <summary>
        /// The stored request id acts as a lock: at most one push may be outstanding at a time.
        /// </summary>
        protected override async Task ExecuteInteractor()
        {
            // The id is cleared only after a bad request or a fully processed response. After a
            // timeout, any other API error or a failed result write it stays set. The next run
            // then stops here with AlreadyRunningPush, before anything is marked as syncing.
            var existingRequestId = getRequestId();

            if (existingRequestId != null)
            {
                Error = SyncErrorType.AlreadyRunningPush;
                throw new InvalidOperationException("The push interactor can be executed only when there is no other outstanding push request.");
            }

            // Preparing the request marks what it holds as syncing in the same query.
            var request = await interactorFactory.Sync.PreparePushRequest().Execute();

            // When the request is empty, nothing is marked, sent or stored.
            if (request.IsEmpty)
                return;

            var requestId = Guid.NewGuid();

            // The id is persisted before anything is sent, so the lock already holds if a later
            // step fails.
            setRequestId(requestId);

            ISyncPushResponse response;

            try
            {
                response = await syncApi.Push(requestId, request);
            }
            catch (BadRequestException)
            {
                // The server rejected this request, so the lock is released and a new push is
                // allowed.
                setRequestId(null);
                Error = SyncErrorType.BadRequestError;
                throw;
            }
            catch (OfflineException ex) when (ex.HasTimedOut)
            {
                // A timeout is tracked and recorded but not rethrown. The method ends normally and
                // the request id stays stored.
                analyticsService.Track(new OfflineModeDetectedEvent(ex.ToString()));
                Error = SyncErrorType.OfflineTimeout;
                return;
            }
            catch
            {
                Error = SyncErrorType.ApiError;
                throw;
            }

            try
            {
                // A failure here keeps the request id set even though the server already answered.
                await databaseQueryFactory.Sync.ProcessPushResult(response).Execute();
            }
            catch
            {
                Error = SyncErrorType.DatabaseError;
                throw;
            }

            setRequestId(null);
        }

        private Guid? getRequestId()
            => appDataSource.Get(AppDataKey.PushRequestIdentifier)?.AsNullableGuid();

        private void setRequestId(Guid? guid)
            => appDataSource.Set(AppData.From(AppDataKey.PushRequestIdentifier, guid));
    }
}
