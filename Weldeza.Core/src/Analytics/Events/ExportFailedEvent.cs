/*
 * Immutable analytics event record that wraps a single ExportFailure value and has no other state.
 */
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record ExportFailedEvent(ExportFailure ExportFailure) : IAnalyticsEvent;
}
