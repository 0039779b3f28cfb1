using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Weldeza.Core.Conversions
{
    /// <summary>
    /// Reads a duration written by a person or by the export: "hh:mm:ss" or "hh:mm" with any
    /// number of hours ("27:05:00"), TimeSpan's own "d.hh:mm:ss", unit forms such as "1h 30m",
    /// "2 h", "45min" or "90s", and a bare number, which counts minutes.
    /// </summary>
    public static class DurationStringConversion
    {
        private static readonly Regex clockFormat =
            new Regex(@"^(?:(\d+)\.)?(\d+):(\d{1,2})(?::(\d{1,2}))?$", RegexOptions.Compiled);

        private static readonly Regex unitFormat =
            new Regex(@"^(?:(\d+(?:[.,]\d+)?)\s*h(?:ours?|rs?)?)?\s*(?:(\d+(?:[.,]\d+)?)\s*m(?:in(?:utes?|s)?)?)?\s*(?:(\d+)\s*s(?:ec(?:onds?|s)?)?)?$",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Null when the text is empty, negative, not a duration or too long for a TimeSpan.
        /// </summary>
        public static TimeSpan? TryConvertToTimeSpan(this string duration)
        {
            try { return convert(duration); }
            catch (OverflowException) { return null; }
        }

        private static TimeSpan? convert(string duration)
        {
            var text = duration?.Trim();
            if (string.IsNullOrEmpty(text))
                return null;

            var clock = clockFormat.Match(text);
            if (clock.Success)
            {
                var minutes = int.Parse(clock.Groups[3].Value);
                var seconds = clock.Groups[4].Success ? int.Parse(clock.Groups[4].Value) : 0;
                if (minutes > 59 || seconds > 59)
                    return null;

                var days = clock.Groups[1].Success ? long.Parse(clock.Groups[1].Value) : 0;
                return TimeSpan.FromDays(days)
                    + TimeSpan.FromHours(long.Parse(clock.Groups[2].Value))
                    + new TimeSpan(0, minutes, seconds);
            }

            if (double.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var bareMinutes))
                return TimeSpan.FromMinutes(bareMinutes);

            var units = unitFormat.Match(text);
            if (!units.Success || !(units.Groups[1].Success || units.Groups[2].Success || units.Groups[3].Success))
                return null;

            return TimeSpan.FromHours(number(units.Groups[1]))
                + TimeSpan.FromMinutes(number(units.Groups[2]))
                + TimeSpan.FromSeconds(number(units.Groups[3]));
        }

        private static double number(Group group)
            => group.Success ? double.Parse(group.Value.Replace(',', '.'), CultureInfo.InvariantCulture) : 0;
    }
}
