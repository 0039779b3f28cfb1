/*
 * Declares positional analytics event records for the auto-tracker, each implementing
 * IAnalyticsEvent with a string that defaults to "windows" when omitted.
 */
using Weldeza.Shared.Analytics;


namespace Weldeza.Core.Analytics.Events
{
    public sealed record AutoTrackerStartFlowEvent(string Origin = "windows") : IAnalyticsEvent;
    public sealed record AutoTrackerRuleCreatedEvent(string Platform = "windows") : IAnalyticsEvent;
    public sealed record AutoTrackerRuleDeletedEvent(string Platform = "windows") : IAnalyticsEvent;
    public sealed record AutoTrackerRuleTriggeredEvent(string Platform = "windows") : IAnalyticsEvent;
    /// <summary>
    /// Enabled has no default, so every caller must supply the toggled state.
    /// </summary>
    public sealed record AutoTrackerToggledEvent(bool Enabled, string Platform = "windows") : IAnalyticsEvent;
}
