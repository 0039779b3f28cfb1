using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Exceptions;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    /// <summary>
    /// Pulls what changed on the server since the last pull. With no earlier pull stored, it pulls
    /// everything and rebuilds the local state from it. The server time of each pull is kept as
    /// the start of the next one.
    /// </summary>
    internal sealed class PullDataInteractor : InteractorBase<Task>, IErrorAwareSyncInteractor
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncApi syncApi;
        private readonly IAppDataSource appDataSource;
        private readonly IAnalyticsService analyticsService;

        public SyncErrorType? Error { get; private set; }

        public PullDataInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncApi syncApi,
            IAppDataSource appDataSource,
            IAnalyticsService analyticsService)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncApi = syncApi;
            this.appDataSource = appDataSource;
            this.analyticsService = analyticsService;
        }

        protected override async Task ExecuteInteractor()
        {
            var since = appDataSource.Get(AppDataKey.LastAccountSync)?.AsNullableLong();
            ISyncPullResponse response;

            try
            {
                response = await syncApi.Pull(since);
            }
            catch (OfflineException exception) when (exception.HasTimedOut)
            {
                analyticsService.Track(new OfflineModeDetectedEvent(exception.ToString()));
                Error = SyncErrorType.OfflineTimeout;
                throw;
            }
            catch
            {
                Error = SyncErrorType.ApiError;
                throw;
            }

            try
            {
                if (since == null)
                    await databaseQueryFactory.Sync.ResetLocalState(response).Execute();
                else
                    await databaseQueryFactory.Sync.ProcessPullResult(response, ISyncPullResponse.Origin.SyncApiIncremental).Execute();
            }
            catch
            {
                Error = SyncErrorType.SaveFailed;
                throw;
            }

            // Stored only after the result is saved, so a failed save pulls the same span again.
            appDataSource.Set(AppDataKey.LastAccountSync, response.ServerTime.ToString());
            appDataSource.Set(AppDataKey.IsInitialSyncCompleted, true.ToString());

            var workspaces = await databaseQueryFactory.Workspaces.Get(onlyAccessible: true).Execute();
            if (workspaces.Count == 0)
                throw new NoWorkspaceException();
        }
    }
}
