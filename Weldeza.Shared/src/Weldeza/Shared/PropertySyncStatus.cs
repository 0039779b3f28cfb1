namespace Weldeza.Shared
{
    /// <summary>
    /// Sync state of one property: InSync (matches the server), SyncNeeded (changed locally, to be
    /// pushed) and Syncing (being pushed). InSync is 0, the default of new columns.
    /// </summary>
    public enum PropertySyncStatus
    {
        InSync,
        SyncNeeded,
        Syncing
    }
}
