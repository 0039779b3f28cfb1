/*
 * One timeline span; its duration is end minus start, negative when the end comes first.
 */
using System;

namespace Weldeza.Shared.Models
{
    public record TimelineEvent(DateTimeOffset StartTime, DateTimeOffset EndTime, string Filename, string Title, bool Idle)
    {
        public TimeSpan Duration => EndTime - StartTime;
    }
}
