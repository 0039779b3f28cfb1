/*
 * Resolves the push request whose id is stored in app data by asking the sync API for its outcome
 * and saving the returned push result to the database. The id is read afresh on every loop pass,
 * so the loop ends once it is cleared, either after a successful save or after the server reports
 * the request as not found. Failures are recorded in Error with the step that failed before being
 * rethrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    internal sealed class ResolveOutstandingPushRequestInteractor
        : InteractorBase<Task>, IErrorAwareSyncInteractor
    {
        private readonly ISyncApi syncApi;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly IAppDataSource appDataSource;

        /// <summary>
        /// Null until a failure; it is set just before a break or rethrow so the caller can tell
        /// which step failed.
        /// </summary>
        public SyncErrorType? Error { get; private set; }

        public ResolveOutstandingPushRequestInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService,
            ISyncApi syncApi,
            IAppDataSource appDataSource)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.analyticsService = analyticsService;
            this.syncApi = syncApi;
            this.appDataSource = appDataSource;
        }

        protected override async Task ExecuteInteractor()
        {
            while (true)
            {
                var pushRequestId = getRequestId();

                // No stored id means nothing to resolve; besides NotFound and a rethrow, this is
                // the only exit from the loop.
                if (pushRequestId == null)
                {
                    break;
                }

                ISyncPushResponse response;

                try
                {
                    response = await syncApi.OutstandingPush(pushRequestId.Value);
                }
                catch (NotFoundException)
                {
                    // The server does not know the request, so the id is cleared and the loop
                    // stops without throwing, while Error still reports NotFound.
                    Error = SyncErrorType.NotFound;
                    clearRequestId();
                    break;
                }
                catch (OfflineException e) when (e.HasTimedOut)
                {
                    analyticsService.Track(new OfflineModeDetectedEvent(e.ToString()));
                    // A timed-out offline error is tracked and the same id is requested again on
                    // the next pass, since it stays stored.
                    continue;
                }
                catch
                {
                    // Other exceptions, including offline errors that did not time out, are
                    // rethrown after marking the outstanding push step as failed.
                    Error = SyncErrorType.ClientSyncOutstandingPush;
                    throw;
                }

                try
                {
                    await databaseQueryFactory.Sync.ProcessPushResult(response).Execute();
                    // Cleared only after the result is saved, so a failed save leaves the id
                    // stored.
                    clearRequestId();
                }
                catch
                {
                    Error = SyncErrorType.SaveFailed;
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing entry yields null through the null-conditional call.
        /// </summary>
        private Guid? getRequestId()
            => appDataSource.Get(AppDataKey.PushRequestIdentifier)?.AsNullableGuid();

        /// <summary>
        /// The next getRequestId call relies on this null to end the loop.
        /// </summary>
        private void clearRequestId()
            => appDataSource.Set(AppDataKey.PushRequestIdentifier, (string)null);
    }
}
