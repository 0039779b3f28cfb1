/*
 * Exposes a Period and truncates a DateTimeOffset timestamp.
 */
using System;

namespace Weldeza.Core.Services.TimelineActivity
{
    public interface ITimelineDistribution
    {
        TimeSpan Period { get; }

        DateTimeOffset Truncate(DateTimeOffset timestamp);
    }
}
