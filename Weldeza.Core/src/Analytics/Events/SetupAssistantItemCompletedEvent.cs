/*
 * Analytics event carrying the setup assistant item type that was completed.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Analytics.Events;

public sealed record SetupAssistantItemCompletedEvent(SetupAssistantItemType Type) : IAnalyticsEvent;
