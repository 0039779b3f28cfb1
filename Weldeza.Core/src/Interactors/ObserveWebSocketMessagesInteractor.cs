/*
 * Turns each message received through the web socket API into a WebSocketSyncJob, passing the job
 * the interactor factory and the analytics service. Messages are mapped one to one, with no
 * filtering or buffering.
 */
using System;
using System.Reactive.Linq;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors
{
    internal sealed class ObserveWebSocketMessagesInteractor : InteractorBase<IObservable<ISyncJob>>
    {
        private readonly IWebSocketApi api;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;

        public ObserveWebSocketMessagesInteractor(
            ILog log,
            IWebSocketApi api,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService)
            : base(log)
        {
            this.api = api;
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
        }

        /// <summary>
        /// Select runs its lambda once per message for each subscriber, so two subscribers receive
        /// separate job objects for the same message.
        /// </summary>
        protected override IObservable<ISyncJob> ExecuteInteractor()
            => api.ObserveMessagesReceived()
                  .Select(msg => new WebSocketSyncJob(interactorFactory, msg, analyticsService));
    }
}
