/*
 * Immutable analytics event record that carries one Message string; two instances are equal when
 * their messages match.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record CommandLineInterfaceParsingError(string Message) : IAnalyticsEvent;
}
