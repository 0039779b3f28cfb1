/*
 * Analytics event naming which nudge link was opened; platform defaults to "windows".
 */
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record Weldeza20NudgeLinkOpenedEvent(Weldeza20NudgeLink Link, string Platform = "windows") : IAnalyticsEvent;
