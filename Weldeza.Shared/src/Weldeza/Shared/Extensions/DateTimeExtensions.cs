using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime ToStartOfDay(this DateTime date) => date.Date;

        /// <summary>
        /// The last tick of the day.
        /// </summary>
        public static DateTime ToEndOfDay(this DateTime date) => date.Date.AddDays(1).AddTicks(-1);

        public static DateTimeOffset RoundDownToMinute(this DateTimeOffset time)
            => time.truncate(TimeSpan.FromMinutes(1));

        public static TimeSpan RoundDownToMinute(this TimeSpan time)
            => TimeSpan.FromTicks(time.Ticks - time.Ticks % TimeSpan.TicksPerMinute);

        public static DateTimeOffset TruncateToHour(this DateTimeOffset time) => time.truncate(TimeSpan.FromHours(1));

        public static DateTimeOffset TruncateToHalfOfHour(this DateTimeOffset time) => time.truncate(TimeSpan.FromMinutes(30));

        public static DateTimeOffset TruncateToQuarterOfHour(this DateTimeOffset time) => time.truncate(TimeSpan.FromMinutes(15));

        public static DateTimeOffset TruncateToMilliSeconds(this DateTimeOffset time) => time.truncate(TimeSpan.FromMilliseconds(1));

        /// <summary>
        /// Rounds to the closest multiple of the given minutes: 7:40 with 15 gives 7:45.
        /// </summary>
        public static TimeSpan RoundToNearestMinutes(this TimeSpan time, int minutes)
        {
            if (minutes <= 0) return time;
            var step = TimeSpan.FromMinutes(minutes).Ticks;
            return TimeSpan.FromTicks((long)Math.Round((double)time.Ticks / step, MidpointRounding.AwayFromZero) * step);
        }

        /// <summary>
        /// "2h 45m"; seconds are dropped.
        /// </summary>
        public static string ToHoursAndMinutesDuration(this TimeSpan duration)
            => $"{(long)duration.TotalHours}h {Math.Abs(duration.Minutes):00}m";

        public static bool IsWithinTolerance(this DateTimeOffset time, DateTimeOffset other, TimeSpan tolerance)
            => (time - other).Duration() <= tolerance;

        /// <summary>
        /// The same local day at the given local time of day.
        /// </summary>
        public static DateTimeOffset WithLocalTime(this DateTimeOffset time, TimeSpan timeOfDay)
            => toLocalOffset(time.ToLocalTime().Date + timeOfDay);

        /// <summary>
        /// The same local time of day on the given date.
        /// </summary>
        public static DateTimeOffset WithLocalDate(this DateTimeOffset time, DateTime date)
            => toLocalOffset(date.Date + time.ToLocalTime().TimeOfDay);

        /// <summary>
        /// How far the clock jumps forward (daylight saving) between this date and the other one,
        /// or null when it does not jump forward.
        /// </summary>
        public static TimeSpan? GetDaylightSavingTimeAdjustment(this DateTime date, DateTime other)
        {
            var change = TimeZoneInfo.Local.GetUtcOffset(other.Date) - TimeZoneInfo.Local.GetUtcOffset(date.Date);
            return change > TimeSpan.Zero ? change : null;
        }

        public static string Formatted(this DateTimeOffset time, TimeFormat format)
            => time.ToString(format.Format, CultureInfo.CurrentCulture);

        /// <summary>
        /// "Today", "Yesterday" or the weekday with the month and day: "Mon, 03/16".
        /// </summary>
        public static string ToFormattedDayString(this DateTime date, DateTime today, DateFormat format)
            => (today.Date - date.Date).Days switch
            {
                0 => Resources.Today,
                1 => Resources.Yesterday,
                _ => date.ToString("ddd, ", CultureInfo.CurrentCulture) + date.ToFormattedMonthDayString(format)
            };

        /// <summary>
        /// Whether the date falls in the week, starting on beginningOfWeek, that holds day.
        /// </summary>
        public static bool IsInWeekOf(this DateTime date, DateTime day, DayOfWeek beginningOfWeek)
        {
            var weekStart = day.Date.AddDays(-(((int)day.DayOfWeek - (int)beginningOfWeek + 7) % 7));
            return date >= weekStart && date < weekStart.AddDays(7);
        }

        /// <summary>
        /// The first and last day of the date's week, e.g. "Mar 4 - Mar 10".
        /// </summary>
        public static string ToFormattedWeekString(this DateTime date, DateTime today, DayOfWeek beginningOfWeek, DateFormat format)
        {
            var weekStart = date.Date.AddDays(-(((int)date.DayOfWeek - (int)beginningOfWeek + 7) % 7));
            return $"{weekStart.ToFormattedMonthDayString(format)} - {weekStart.AddDays(6).ToFormattedMonthDayString(format)}";
        }

        public static string ToFormattedMonthDayString(this DateTime date, DateFormat format)
            => date.ToString(format.MonthDayFormat, CultureInfo.CurrentCulture);

        /// <summary>
        /// Keeps the items whose span lies wholly inside the span of at least one range; the
        /// selector gives (range start, range end, item start, item end).
        /// </summary>
        public static IEnumerable<TItem> WhereCompletelyFitsAnyOf<TItem, TRange>(
            this IEnumerable<TItem> items,
            IEnumerable<TRange> ranges,
            Func<TRange, TItem, (DateTimeOffset rangeStart, DateTimeOffset rangeEnd, DateTimeOffset itemStart, DateTimeOffset itemEnd)> spans)
        {
            var rangeList = ranges.ToList();
            return items.Where(item => rangeList.Any(range =>
            {
                var (rangeStart, rangeEnd, itemStart, itemEnd) = spans(range, item);
                return rangeStart <= itemStart && itemEnd <= rangeEnd;
            }));
        }

        private static DateTimeOffset truncate(this DateTimeOffset time, TimeSpan step)
            => new(time.Ticks - time.Ticks % step.Ticks, time.Offset);

        private static DateTimeOffset toLocalOffset(DateTime localTime)
            => new(localTime, TimeZoneInfo.Local.GetUtcOffset(localTime));
    }
}
