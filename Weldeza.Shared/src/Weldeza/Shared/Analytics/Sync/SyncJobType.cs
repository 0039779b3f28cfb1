namespace Weldeza.Shared.Analytics.Sync
{
    public enum SyncJobType
    {
        WebSocket,
        Regular
    }
}
