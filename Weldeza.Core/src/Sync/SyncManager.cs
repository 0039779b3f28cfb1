/*
 * Runs sync jobs one at a time from a queue on the background scheduler and reports progress and
 * errors as observables. Full syncs come from ForceFullSync, which the API limiter gates, and from
 * WebSocket reconnections. Each WebSocket message arrives as a job of its own. A full sync
 * replaces everything queued, and a WebSocket job is dropped while a full sync waits at the head.
 * Freezing ignores new jobs, cancels the running one and drops the WebSocket subscriptions;
 * callers can request it, and deprecation or unauthorized errors also trigger it.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Services;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Storage.Exceptions;
using Weldeza.Networking.Exceptions;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Sync;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Sync
{
    public class SyncManager : ISyncManager
    {
        private readonly Queue<ISyncJob> queue = new Queue<ISyncJob>();
        /// <summary>
        /// True from the moment a processing pass is scheduled until a pass finds the queue empty.
        /// It is guarded by the queue lock and keeps enqueue from scheduling a second pass.
        /// </summary>
        private bool jobQueuedOrRunning;

        private readonly ISchedulerProvider schedulerProvider;
        private readonly IApiLimiter apiLimiter;
        private readonly IAnalyticsService analyticsService;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISubject<SyncProgress> progress;
        private readonly ISubject<Exception> errors;
        /// <summary>
        /// Held as a BehaviorSubject so enqueue can read the current value synchronously.
        /// </summary>
        private readonly BehaviorSubject<bool> isFrozen = new BehaviorSubject<bool>(false);
        private readonly CompositeDisposable disposable = new CompositeDisposable();
        /// <summary>
        /// Passed to every job run and cancelled once, on the first freeze.
        /// </summary>
        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();

        public int Version => 2;

        public SyncManager(
            IApiLimiter apiLimiter,
            IAnalyticsService analyticsService,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider)
        {
            Ensure.Argument.IsNotNull(apiLimiter, nameof(apiLimiter));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));

            this.apiLimiter = apiLimiter;
            this.analyticsService = analyticsService;
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;

            // Starts as Synced. As a BehaviorSubject it replays the latest progress to new
            // subscribers, which Freeze relies on.
            progress = new BehaviorSubject<SyncProgress>(SyncProgress.Synced);
            errors = new Subject<Exception>();
            IsFrozen = isFrozen.AsObservable();

            interactorFactory.Sync
                .ObserveWebSocketMessages()
                .Execute()
                .Subscribe(enqueue)
                .DisposedBy(disposable);

            interactorFactory.Sync
                .ObserveWebSocketReconnection()
                .Execute()
                .ThrottleFirst(TimeSpan.FromMinutes(5), schedulerProvider.BackgroundScheduler)
                .Subscribe(_ => ForceFullSync())
                .DisposedBy(disposable);

            interactorFactory.Sync
                .ObserveWebSocketErrors()
                .Execute()
                .Subscribe(trackWebSocketError)
                .DisposedBy(disposable);
        }

        private void trackWebSocketError(WebSocketError error)
        {
            // Only errors that carry a type get the two typed events. The exception is tracked
            // separately, so one error can produce up to three events.
            if (error.Type != null)
            {
                analyticsService.Track(new SyncErrorEvent(SyncJobType.WebSocket, error.Type.Value, SyncStep.Local));
                analyticsService.Track(new WebSocketErrorEvent(error.Exception?.Message ?? "", error.Type.Value));
            }

            if (error.Exception != null)
            {
                analyticsService.Track(error.Exception);
            }
        }

        public IObservable<SyncProgress> ProgressObservable => progress.AsObservable();

        public IObservable<Exception> Errors => errors.AsObservable();

        public IObservable<bool> IsFrozen { get; }

        /// <summary>
        /// The limiter's answer is mapped to an observable of SyncState and flattened. When the
        /// limiter refuses, progress shows ApiLimiterActive and the returned observable completes
        /// with no state.
        /// </summary>
        public IObservable<SyncState> ForceFullSync(SyncRequestOrigin syncOrigin = SyncRequestOrigin.Scheduled)
            => apiLimiter.IsFullSyncAllowedFor(syncOrigin)
                .Select(enqueueJobIfAllowedOrUpdateProgressToApiLimiterActive)
                .ToObservable()
                .SelectMany(Identity);

        private IObservable<SyncState> enqueueJobIfAllowedOrUpdateProgressToApiLimiterActive(bool isSyncAllowed)
        {
            if (!isSyncAllowed)
            {
                progress.OnNext(SyncProgress.ApiLimiterActive);
                return Observable.Empty<SyncState>();
            }
            return enqueueJob();
        }

        private IObservable<SyncState> enqueueJob()
        {
            lock (queue)
            {
                // A full sync that still waits brings the same data, so its callers wait for that
                // one (a new job would replace it, and the replaced job's state would never end).
                if (queue.Count > 0 && queue.Peek() is RegularSyncJob waiting)
                    return waiting.SyncState;
                var job = new RegularSyncJob(analyticsService, interactorFactory, schedulerProvider);
                enqueue(job);
                return job.SyncState;
            }
        }

        private void enqueue(ISyncJob job)
        {
            // While frozen, jobs are dropped before the lock is taken.
            if (isFrozen.Value) return;
            lock (queue)
            {
                switch (job)
                {
                    case RegularSyncJob _:
                        // A full sync covers everything already queued, so pending jobs are
                        // discarded.
                        queue.Clear();
                        queue.Enqueue(job);
                        break;

                    // A WebSocket job behind a waiting full sync matches no case and is dropped,
                    // since the full sync brings the same changes.
                    case WebSocketSyncJob _ when queue.Count == 0 || !(queue.Peek() is RegularSyncJob):
                        queue.Enqueue(job);
                        break;
                }

                // Only the first enqueue after the queue drains schedules a pass. Later calls just
                // add jobs that the running pass will take.
                if (!jobQueuedOrRunning)
                {
                    jobQueuedOrRunning = true;
                    schedulerProvider.BackgroundScheduler
                        .ScheduleAsync((_, __) => processQueue());
                }
            }
        }

        private async Task processQueue()
        {
            while (true)
            {
                ISyncJob item;
                lock (queue)
                {
                    // The flag is cleared under the same lock as enqueue's check, so any job
                    // enqueued after this point starts a new pass.
                    if (queue.Count == 0)
                    {
                        jobQueuedOrRunning = false;
                        break;
                    }
                    item = queue.Dequeue();
                }

                try
                {
                    // Each job moves progress to Syncing before it runs and to Synced after it
                    // finishes.
                    progress.OnNext(SyncProgress.Syncing);
                    await item.Run(cancellationToken.Token);
                    progress.OnNext(SyncProgress.Synced);
                }
                catch (LocalEntityMissingDuringSyncException)
                {
                    // A WebSocket change that hits a missing local entity is recovered with a full
                    // sync, and this pass ends. For other job types this exception is swallowed
                    // and the loop moves on to the next job.
                    if (item is WebSocketSyncJob)
                    {
                        retryRegularSync();
                        break;
                    }
                }
                catch (Exception e)
                {
                    processError(e);
                    // The failed job is not requeued. The flag is still true, so enqueue would not
                    // start a pass; this scheduled pass continues with whatever is left in the
                    // queue.
                    schedulerProvider.BackgroundScheduler
                        .ScheduleAsync((_, __) => processQueue());
                    break;
                }
            }
        }

        private void retryRegularSync()
        {
            // enqueueJob either returns the waiting full sync or queues a new one, clearing the
            // rest of the queue. The flag is still true, so the pass has to be scheduled here.
            enqueueJob();
            schedulerProvider.BackgroundScheduler
                .ScheduleAsync((_, __) => processQueue());
        }

        public IObservable<SyncState> Freeze()
        {
            freeze();
            // Because progress replays its latest value, this completes at once when nothing is
            // syncing. Otherwise it waits for the running job's end state and maps it to Sleep.
            return progress
                .SkipWhile(p => p == SyncProgress.Syncing)
                .FirstAsync()
                .SelectValue(SyncState.Sleep);
        }

        private void freeze()
        {
            lock (queue)
            {
                // Only the first freeze acts. Disposing the composite ends the WebSocket message,
                // reconnection and error subscriptions.
                if (!isFrozen.Value)
                {
                    isFrozen.OnNext(true);
                    cancellationToken.Cancel();
                    disposable.Dispose();
                }
            }
        }

        private void processError(Exception error)
        {
            analyticsService.Track(new SyncFailedException(error));

            analyticsService.Track(new SyncFailedEvent(error));

            // A missing workspace is reported on Errors, but progress shows Synced rather than
            // Failed.
            if (error is NoWorkspaceException)
            {
                errors.OnNext(error);
                progress.OnNext(SyncProgress.Synced);
            }
            else if (error is OfflineException offlineException)
            {
                progress.OnNext(SyncProgress.OfflineModeDetected);
                analyticsService.Track(new OfflineModeDetectedEvent(offlineException.ToString()));
            }
            else
            {
                progress.OnNext(SyncProgress.Failed);
            }

            // These errors freeze the manager. The Failed sent here comes after any Synced or
            // OfflineModeDetected sent above, so it is the last progress value.
            if (error is ClientDeprecatedException ||
                error is ApiDeprecatedException ||
                error is UnauthorizedException)
            {
                Freeze();
                errors.OnNext(error);
                progress.OnNext(SyncProgress.Failed);
            }
        }

        public IObservable<Unit> ForceStopSync()
        {
            freeze();
            // Reports Unknown after freezing, and the returned observable emits once right away.
            progress.OnNext(SyncProgress.Unknown);
            analyticsService.Track(new ForceStopSync());
            return Observable.Return(Unit.Default);
        }
    }
}
