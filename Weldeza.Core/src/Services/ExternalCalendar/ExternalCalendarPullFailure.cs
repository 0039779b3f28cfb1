/*
 * Reasons an external calendar pull can fail: offline or unknown.
 */
namespace Weldeza.Core.Services.ExternalCalendar
{
    public enum ExternalCalendarPullFailure
    {
        Offline,
        Unknown
    }
}
