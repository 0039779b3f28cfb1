/*
 * Immutable analytics event record that holds the ReleaseChannel chosen before the override.
 */
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record ReleaseChannelOverridden(ReleaseChannel PreviouslyChosenChannel) : IAnalyticsEvent;
