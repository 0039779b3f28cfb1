/*
 * Sync stages: asleep, pulling, pushing, cleaning up or pulling time entries.
 */
namespace Weldeza.Core.Sync
{
    public enum SyncState
    {
        Sleep,
        Pull,
        Push,
        CleanUp,
        PullTimeEntries
    }
}
