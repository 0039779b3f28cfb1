/*
 * Analytics event carrying the slide number at dismissal; platform defaults to "windows".
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record Weldeza20NudgeDismissedEvent(int Slide, string Platform = "windows") : IAnalyticsEvent;
