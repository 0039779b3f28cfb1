/*
 * Runs one WebSocket message as a sync job. The interactor factory resolves an interactor for the
 * message, the job executes it, and any error type the interactor records is tracked as a
 * local-step WebSocket sync error. Exceptions are passed on to the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Core.Sync
{
    public class WebSocketSyncJob : ISyncJob
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ResponseBuilder message;
        private readonly IAnalyticsService analyticsService;

        public WebSocketSyncJob(IInteractorFactory interactorFactory, ResponseBuilder message, IAnalyticsService analyticsService)
        {
            this.interactorFactory = interactorFactory;
            this.message = message;
            this.analyticsService = analyticsService;
        }

        public async Task Run(CancellationToken token)
        {
            var interactor = interactorFactory.Sync.ResolveWebSocketMessage(message);
            try
            {
                await interactor.Execute();
                // The interactor's recorded error is tracked on both paths. On failure the
                // exception is rethrown afterwards, so SyncManager can react, for example by
                // starting a full sync on a missing local entity.
                trackError(interactor.Error);
            }
            catch (Exception)
            {
                trackError(interactor.Error);
                throw;
            }
        }

        private void trackError(SyncErrorType? error)
        {
            // A null error means no error type was recorded, so nothing is tracked.
            if (error == null) return;
            analyticsService.Track(new SyncErrorEvent(SyncJobType.WebSocket, error.Value, SyncStep.Local));
        }
    }
}
