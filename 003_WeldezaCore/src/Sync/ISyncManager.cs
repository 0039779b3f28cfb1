using System;
using System.Reactive;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Sync
{
    public interface ISyncManager
    {
        int Version { get; }

        /// <summary>
        /// Origin defaults to App when the caller does not name one.
        /// </summary>
        IObservable<SyncState> ForceFullSync(SyncRequestOrigin syncOrigin = SyncRequestOrigin.App);

        IObservable<Unit> ForceStopSync();

        IObservable<SyncProgress> ProgressObservable { get; }

        IObservable<bool> IsFrozen { get; }

        IObservable<SyncState> Freeze();

        IObservable<Exception> Errors { get; }
    }
}
