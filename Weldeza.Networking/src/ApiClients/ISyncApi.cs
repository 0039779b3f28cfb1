using System;
using System.Threading.Tasks;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Networking.ApiClients
{
    public interface ISyncApi
    {
        /// <summary>
        /// Everything the user sees, or with <paramref name="since"/> (unix seconds, a previous
        /// ServerTime) only what changed from then on, deletions included.
        /// </summary>
        Task<ISyncPullResponse> Pull(long? since = null);

        /// <summary>
        /// The server keeps the answer under <paramref name="requestId"/>, so a repeated push with
        /// the same id gets the same answer.
        /// </summary>
        Task<ISyncPushResponse> Push(Guid requestId, Request request);

        /// <summary>
        /// The stored answer to an earlier push; NotFoundException when the server has none.
        /// </summary>
        Task<ISyncPushResponse> OutstandingPush(Guid requestId);
    }
}
