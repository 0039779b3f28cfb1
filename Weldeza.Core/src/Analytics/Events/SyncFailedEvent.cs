/*
 * Analytics event built from a sync exception, keeping its short type name, message and stack
 * trace as single-line strings.
 */
using System;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record SyncFailedEvent : IAnalyticsEvent
{
    public string Type { get; }
    public string Message { get; }
    public string StackTrace { get; }

    public SyncFailedEvent(Exception ex)
    {
        Type = ex.GetType().Name;
        // Each CR and each LF becomes one space, so "a\r\nb" turns into "a  b" with two spaces.
        Message = ex.Message.Replace("\r", " ").Replace("\n", " ");
        // StackTrace is null for an exception that was never thrown; the ?? turns that into an
        // empty string.
        StackTrace = ex.StackTrace?.Replace("\r", " ").Replace("\n", " ") ?? "";
    }
}
