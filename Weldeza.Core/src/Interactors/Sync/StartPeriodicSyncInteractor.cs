/*
 * Starts a background schedule that forces a full sync right away and then every 30 minutes on the
 * given scheduler, and returns one disposable that stops it. The schedule also stops itself the
 * first time the sync manager reports being frozen.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Weldeza.Core.Extensions;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors.Sync
{
    internal class StartPeriodicSyncInteractor : InteractorBase<IDisposable>
    {
        private static readonly TimeSpan backgroundFetchInterval = TimeSpan.FromMinutes(30);

        private readonly ISyncManager syncManager;
        private readonly IScheduler scheduler;

        public StartPeriodicSyncInteractor(
            ILog log,
            ISyncManager syncManager,
            IScheduler scheduler)
            : base(log)
        {
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));
            Ensure.Argument.IsNotNull(scheduler, nameof(scheduler));

            this.syncManager = syncManager;
            this.scheduler = scheduler;
        }

        protected override IDisposable ExecuteInteractor()
        {
            var syncingDisposeBag = new CompositeDisposable();

            Observable.Interval(backgroundFetchInterval, scheduler)
                .StartImmediately()
                .Subscribe(_ => syncManager.ForceFullSync(SyncRequestOrigin.Scheduled))
                .DisposedBy(syncingDisposeBag);

            syncManager.IsFrozen
                .Where(Shared.Extensions.CommonFunctions.Identity)
                .Subscribe(_ => syncingDisposeBag.Dispose())
                .DisposedBy(syncingDisposeBag);

            // The caller gets the same bag, so disposing it from outside stops the schedule just
            // as freezing does.
            return syncingDisposeBag;
        }
    }
}
