/*
 * Sync progress states. Unknown is pinned to zero, so it is the enum's default value.
 */
namespace Weldeza.Core.Sync
{
    public enum SyncProgress
    {
        Unknown = 0,
        Syncing,
        Synced,
        OfflineModeDetected,
        ApiLimiterActive,
        Failed
    }
}
