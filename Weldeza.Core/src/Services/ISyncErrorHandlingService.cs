/*
 * Takes an ISyncManager whose errors it is to handle.
 */
using Weldeza.Core.Sync;

namespace Weldeza.Core.Services
{
    public interface ISyncErrorHandlingService
    {
        void HandleErrorsOf(ISyncManager syncManager);
    }
}
