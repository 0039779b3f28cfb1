/*
 * Analytics event record with no properties, so every instance compares equal by value.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record FavoriteRemovedEvent : IAnalyticsEvent
{
}
