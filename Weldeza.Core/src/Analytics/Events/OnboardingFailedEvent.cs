/*
 * Analytics event record with no properties; its type alone marks the occurrence.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record OnboardingFailedEvent : IAnalyticsEvent
{
}
