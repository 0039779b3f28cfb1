using System;

namespace Weldeza.Core.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        private static readonly long ticksPerQuarter = TimeSpan.FromMinutes(15).Ticks;

        /// <summary>
        /// The next quarter of an hour, or the time itself when it is one: 10:05 becomes 10:15,
        /// 10:15 stays.
        /// </summary>
        public static DateTimeOffset RoundUpToClosestQuarter(this DateTimeOffset time)
        {
            var remainder = time.Ticks % ticksPerQuarter;
            return remainder == 0 ? time : time.AddTicks(ticksPerQuarter - remainder);
        }
    }
}
