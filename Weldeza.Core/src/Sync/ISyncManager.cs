using System;
using System.Reactive;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Sync
{
    public interface ISyncManager
    {
        int Version { get; }

        /// <summary>
        /// Origin defaults to Scheduled (a sync the app starts itself) when the caller does not name one.
        /// </summary>
        IObservable<SyncState> ForceFullSync(SyncRequestOrigin syncOrigin = SyncRequestOrigin.Scheduled);

        IObservable<Unit> ForceStopSync();

        IObservable<SyncProgress> ProgressObservable { get; }

        IObservable<bool> IsFrozen { get; }

        IObservable<SyncState> Freeze();

        IObservable<Exception> Errors { get; }
    }
}
