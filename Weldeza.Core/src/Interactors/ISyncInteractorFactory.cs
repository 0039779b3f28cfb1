/*
 * Declares the sync interactors: preparing and resolving push requests, pulling, pushing, cleaning
 * up, periodic and full syncs, and web socket messages, reconnections and errors. The pull, push,
 * clean-up and resolve steps return IErrorAwareSyncInteractor. The rest return an IInteractor
 * around a Task, an observable or an IDisposable.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Core.Sync;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Networking.Sync.Push;

namespace Weldeza.Core.Interactors
{
    public interface ISyncInteractorFactory
    {
        IInteractor<Task<Request>> PreparePushRequest();
        IErrorAwareSyncInteractor ResolveOutstandingPushRequest();

        IErrorAwareSyncInteractor Pull();

        IErrorAwareSyncInteractor Push();

        IErrorAwareSyncInteractor CleanUp();

        IInteractor<IDisposable> StartPeriodicSync(IScheduler scheduler);
        IInteractor<IObservable<Unit>> TriggerFullSync();

        IInteractor<IObservable<ISyncJob>> ObserveWebSocketMessages();
        IInteractor<IObservable<Unit>> ObserveWebSocketReconnection();
        IInteractor<IObservable<WebSocketError>> ObserveWebSocketErrors();
        IErrorAwareSyncInteractor ResolveWebSocketMessage(ResponseBuilder message);

        IInteractor<IObservable<bool>> ObserveIfInitialSyncIsRunning();
    }
}
