/*
 * Analytics event record bundling a long duration, an idle start instant, an idle time span and a
 * running entry start.
 */
using System;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record IdleDetectionFailedEvent(
    long Duration,
    DateTimeOffset IdleSince,
    TimeSpan IdleTime,
    DateTimeOffset RunningEntryStart
) : IAnalyticsEvent;
