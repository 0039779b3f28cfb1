/*
 * Record carrying only where a time entry stop came from.
 */
using Weldeza.Core.Analytics;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record StopTimeEntryEvent(TimeEntryStopOrigin Origin) : IAnalyticsEvent;
