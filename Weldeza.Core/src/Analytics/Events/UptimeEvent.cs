/*
 * Immutable analytics event record that holds the uptime duration as a string, not a TimeSpan.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record UptimeEvent(string Duration) : IAnalyticsEvent;
}
