namespace Weldeza.Shared.Analytics.Sync
{
    public enum SyncStep
    {
        Local
    }
}
