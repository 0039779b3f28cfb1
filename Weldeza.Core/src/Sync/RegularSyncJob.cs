using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Core.Sync
{
    /// <summary>
    /// The full sync: finish a push the server may have answered without us hearing back, pull
    /// what changed, push what changed here, and clean up. SyncState reports each step and ends
    /// with Sleep, also after a failure; a failing step is tracked and its exception goes to the
    /// sync manager.
    /// </summary>
    public class RegularSyncJob : ISyncJob
    {
        private readonly IAnalyticsService analyticsService;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ReplaySubject<SyncState> syncState = new ReplaySubject<SyncState>();

        public IObservable<SyncState> SyncState { get; }

        public RegularSyncJob(
            IAnalyticsService analyticsService,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider)
        {
            this.analyticsService = analyticsService;
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;

            SyncState = syncState.AsObservable();
        }

        public async Task Run(CancellationToken token)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                syncState.OnNext(Sync.SyncState.Pull);
                await runStep(interactorFactory.Sync.ResolveOutstandingPushRequest(), SyncStep.OutstandingPush, token);
                await runStep(interactorFactory.Sync.Pull(), SyncStep.Pull, token);

                syncState.OnNext(Sync.SyncState.Push);
                await runStep(interactorFactory.Sync.Push(), SyncStep.Push, token);

                syncState.OnNext(Sync.SyncState.CleanUp);
                await runStep(interactorFactory.Sync.CleanUp(), SyncStep.CleanUp, token);
            }
            finally
            {
                // The job ends in Sleep whether it succeeded or not; a failure reaches the sync
                // manager as the exception, which reports it through its progress and errors.
                syncState.OnNext(Sync.SyncState.Sleep);
                syncState.OnCompleted();
                analyticsService.Track(new SyncJobPerformanceEvent { Duration = stopwatch.Elapsed });
            }
        }

        private async Task runStep(IErrorAwareSyncInteractor interactor, SyncStep step, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                await interactor.Execute();
            }
            finally
            {
                if (interactor.Error is SyncErrorType error)
                    analyticsService.Track(new SyncErrorEvent(SyncJobType.Regular, error, step));
            }
        }
    }
}
