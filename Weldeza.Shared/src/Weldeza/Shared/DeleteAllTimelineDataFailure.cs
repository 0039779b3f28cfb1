namespace Weldeza.Shared
{
    public enum DeleteAllTimelineDataFailure
    {
        ErrorDeletingDataInCloud
    }
}
