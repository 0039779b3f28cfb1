/*
 * What started a sync: the schedule, a data change, or a manual request.
 */
namespace Weldeza.Shared.Models.Sync
{
    public enum SyncRequestOrigin
    {
        Scheduled,
        DataChange,
        Manual
    }
}
