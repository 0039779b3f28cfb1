using System;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Storage.Queries
{
    /// <summary>
    /// Queries of the sync cycle: prepare and mark what is pushed, apply push and pull results,
    /// and tidy up afterwards.
    /// </summary>
    public interface ISyncDatabaseQueryFactory
    {
        /// <summary>
        /// Reads what waits to be pushed, makes the request of it and marks what the request holds
        /// as syncing, in one query, so an edit made meanwhile is either in the request or stays
        /// pending.
        /// </summary>
        IQuery<Task<TRequest>> MarkEntitiesAsSyncing<TRequest>(Func<PushRequestEntities, TRequest> prepareRequest)
            where TRequest : ISyncPushRequest;
        IQuery<Task<Unit>> ProcessPushResult(ISyncPushResponse pushResponse);
        IQuery<Task<Unit>> ProcessPullResult(ISyncPullResponse pullResponse, ISyncPullResponse.Origin origin);
        IQuery<Task<Unit>> ResetLocalState(ISyncPullResponse response);
        IQuery<Task<Unit>> CleanUp();
    }
}
