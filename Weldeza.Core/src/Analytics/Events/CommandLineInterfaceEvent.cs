/*
 * Immutable analytics event record that carries only the command-line interface event type.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record CommandLineInterfaceEvent(CommandLineInterfaceEventType Type) : IAnalyticsEvent;
}
