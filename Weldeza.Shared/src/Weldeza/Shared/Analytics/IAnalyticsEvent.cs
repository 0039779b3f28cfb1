namespace Weldeza.Shared.Analytics
{
    /// <summary>
    /// Marker for analytics events; an event's public properties are its data.
    /// </summary>
    public interface IAnalyticsEvent
    {
    }
}
