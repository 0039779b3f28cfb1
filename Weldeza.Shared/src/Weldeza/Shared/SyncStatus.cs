namespace Weldeza.Shared
{
    /// <summary>
    /// Sync state of a whole entity. InSync is 0, the value stored for rows that predate a column.
    /// </summary>
    public enum SyncStatus
    {
        InSync,
        SyncNeeded,
        Syncing,
        SyncFailed
    }
}
