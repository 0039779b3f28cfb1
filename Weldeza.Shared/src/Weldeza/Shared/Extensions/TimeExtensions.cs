using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class TimeExtensions
    {
        /// <summary>
        /// Hours are not capped at 24: 26 hours give "26:00:00". Negative spans get a leading "-".
        /// </summary>
        public static string ToFormattedString(this TimeSpan duration, DurationFormat format)
        {
            var sign = duration < TimeSpan.Zero ? "-" : string.Empty;
            var absolute = duration.Duration();
            var hours = (long)absolute.TotalHours;
            var hoursText = format == DurationFormat.Classic ? hours.ToString("00") : hours.ToString();
            return $"{sign}{hoursText}:{absolute.Minutes:00}:{absolute.Seconds:00}";
        }

        public static string ToFormattedString(this TimeSpan duration)
            => duration.ToFormattedString(DurationFormat.Improved);

        /// <summary>
        /// A time of day (a span since midnight) in the given format, e.g. "9:05 PM" or "21:05".
        /// </summary>
        public static string ToFormattedTimeOfDay(this TimeSpan timeOfDay, TimeFormat format)
            => DateTime.MinValue.Add(timeOfDay).ToString(format.Format, CultureInfo.CurrentCulture);

        public static DateTimeOffset Min(this DateTimeOffset first, DateTimeOffset second)
            => first <= second ? first : second;

        public static DateTimeOffset Max(this DateTimeOffset first, DateTimeOffset second)
            => first >= second ? first : second;

        public static TimeSpan Sum<T>(this IEnumerable<T> items, Func<T, TimeSpan> selector)
            => items.Aggregate(TimeSpan.Zero, (sum, item) => sum + selector(item));
    }
}
