/*
 * Sealed analytics event record with no properties, so its type alone identifies the event.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record KeyboardHookFailedEvent : IAnalyticsEvent;
