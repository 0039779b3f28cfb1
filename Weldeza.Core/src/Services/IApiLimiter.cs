/*
 * Asynchronously decides whether a full sync is allowed for a given sync origin.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Services
{
    public interface IApiLimiter
    {
        Task<bool> IsFullSyncAllowedFor(SyncRequestOrigin syncOrigin);
    }
}
