using System;

namespace Weldeza.Shared.Analytics
{
    /// <summary>
    /// Base of events that report how long a piece of work took.
    /// </summary>
    public abstract class AnalyticsBenchmarkingEvent : IAnalyticsEvent
    {
        public TimeSpan Duration { get; init; }
    }
}
