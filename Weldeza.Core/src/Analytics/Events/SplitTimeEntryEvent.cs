/*
 * Sealed analytics event record whose only data is the split time entry's origin.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record SplitTimeEntryEvent(SplitTimeEntryOrigin Origin) : IAnalyticsEvent;
