namespace Weldeza.Shared.Analytics.Sync
{
    public enum SyncErrorType
    {
        AlreadyRunningPush,
        ApiError,
        BadRequestError,
        ClientSyncOutstandingPush,
        ClientSyncPullStart,
        DatabaseError,
        NotFound,
        OfflineTimeout,
        SaveFailed
    }
}
