/*
 * Analytics events for goal creation and removal; Source defaults to "windows" when omitted.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record GoalCreatedEvent(string Source = "windows") : IAnalyticsEvent;
    public sealed record GoalRemovedEvent(string Source = "windows") : IAnalyticsEvent;
}
