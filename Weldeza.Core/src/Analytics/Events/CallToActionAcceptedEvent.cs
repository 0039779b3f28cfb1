/*
 * Immutable analytics event carrying the call-to-action type that was accepted.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record CallToActionAcceptedEvent(CallToActionType Type) : IAnalyticsEvent;
}
