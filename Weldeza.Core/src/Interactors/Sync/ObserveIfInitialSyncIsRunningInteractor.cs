/*
 * Emits whether an initial sync is in progress: true only while the sync manager reports Syncing
 * and the stored initial-sync-completed flag is not true. The two streams are combined on their
 * latest values, so nothing is emitted until each has produced a value.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Storage;

namespace Weldeza.Core.Interactors.Sync
{
    public class ObserveIfInitialSyncIsRunningInteractor : InteractorBase<IObservable<bool>>
    {
        private readonly IAppDataSource appDataSource;
        private readonly ISyncManager syncManager;

        public ObserveIfInitialSyncIsRunningInteractor(
            ILog log,
            IAppDataSource appDataSource,
            ISyncManager syncManager)
            : base(log)
        {
            Ensure.Argument.IsNotNull(appDataSource, nameof(appDataSource));
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));

            this.appDataSource = appDataSource;
            this.syncManager = syncManager;
        }

        protected override IObservable<bool> ExecuteInteractor()
        {
            // A missing entry, or a value that does not read as true, counts as not completed.
            var activeAccountFlagObservable =
                appDataSource
                .Observe(AppDataKey.IsInitialSyncCompleted)
                .Select(appData => appData?.AsBool() == true);

            var isInitialSyncRunningObservable =
                syncManager
                .ProgressObservable
                .Select(progress => progress == SyncProgress.Syncing)
                .CombineLatest(activeAccountFlagObservable, (isSyncing, isInitialSyncCompleted) => isSyncing && !isInitialSyncCompleted)
                .DistinctUntilChanged();

            // Equal consecutive results are dropped, so progress staying at Syncing with the flag
            // false emits true only once.
            return isInitialSyncRunningObservable;
        }
    }
}
