/*
 * Analytics event record whose only value is an AppScreen, compared by value like any record.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record GetWindowFailedEvent(
    AppScreen Screen
) : IAnalyticsEvent;
