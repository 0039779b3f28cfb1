using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// Duration is in seconds, null for a running entry or when several entries are deleted.
/// </summary>
public sealed record DeleteTimeEntryEvent(TimeEntryDeleteOrigin Origin, long? Duration) : IAnalyticsEvent;

/// <summary>
/// Source tells whether the suggestion came from a calendar event or a shared entry.
/// </summary>
public sealed record TimeEntrySuggestionAcceptedEvent(TimeEntrySuggestionSource Source) : IAnalyticsEvent;

public sealed record TimeEntrySuggestionDismissedEvent(TimeEntrySuggestionSource Source) : IAnalyticsEvent;
