/*
 * Analytics event for the nudge being shown; platform defaults to "windows".
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record Weldeza20NudgeShownEvent(string Platform = "windows") : IAnalyticsEvent;
