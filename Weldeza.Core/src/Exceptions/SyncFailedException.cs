using System;

namespace Weldeza.Core.Exceptions
{
    /// <summary>
    /// Wraps whatever failed a sync job, so analytics can group sync failures apart from others.
    /// </summary>
    public sealed class SyncFailedException : Exception
    {
        public SyncFailedException(Exception innerException)
            : base($"Sync failed: {innerException?.Message}", innerException)
        {
        }
    }
}
