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
        IQuery<Task<Unit>> MarkEntitiesAsSyncing(ISyncPushRequest pushRequest);
        IQuery<Task<PushRequestEntities>> PreparePushRequestEntities();
        IQuery<Task<Unit>> ProcessPushResult(ISyncPushResponse pushResponse);
        IQuery<Task<Unit>> ProcessPullResult(ISyncPullResponse pullResponse, ISyncPullResponse.Origin origin);
        IQuery<Task<Unit>> ResetLocalState(ISyncPullResponse response);
        IQuery<Task<Unit>> CleanUp();
    }
}
