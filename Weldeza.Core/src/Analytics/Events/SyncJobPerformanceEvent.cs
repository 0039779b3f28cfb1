/*
 * Declares a sealed benchmarking analytics event that adds nothing to its
 * AnalyticsBenchmarkingEvent base.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed class SyncJobPerformanceEvent : AnalyticsBenchmarkingEvent
    {
    }
}
