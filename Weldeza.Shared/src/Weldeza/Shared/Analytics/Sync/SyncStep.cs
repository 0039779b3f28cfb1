namespace Weldeza.Shared.Analytics.Sync
{
    /// <summary>
    /// Sync steps that analytics can report, in the order they are listed.
    /// </summary>
    public enum SyncStep
    {
        Local,
        OutstandingPush,
        Pull,
        Push,
        CleanUp
    }
}
