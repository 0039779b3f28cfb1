/*
 * Analytics event record whose only value is a time entry start origin, with record value
 * equality.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record TimeEntryProjectWorkspaceMismatchEvent(
    TimeEntryStartOrigin Origin
) : IAnalyticsEvent;
