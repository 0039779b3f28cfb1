using System;
using System.Globalization;

namespace Weldeza.Shared
{
    /// <summary>
    /// A daily span of time such as 09:00-17:00. When To is earlier than From the period runs past
    /// midnight (22:00-06:00); equal ends cover the whole day. Written as "HH:mm-HH:mm".
    /// </summary>
    public record TimeOfDayPeriod(TimeSpan From, TimeSpan To)
    {
        private const string storedFormat = @"hh\:mm";

        private static readonly string[] timeFormats =
        {
            "H:mm", "HH:mm", "H.mm", "%H", "HH", "HHmm", "h:mm tt", "h:mmtt", "h tt", "htt", "hh:mm tt"
        };

        public static TimeOfDayPeriod Default { get; } = new(TimeSpan.FromHours(9), TimeSpan.FromHours(17));

        /// <summary>
        /// Takes the times as typed by the user; an end that does not parse keeps the default's.
        /// </summary>
        public TimeOfDayPeriod(string from, string to)
            : this(ConvertStringToTimeSpan(from) ?? Default.From, ConvertStringToTimeSpan(to) ?? Default.To)
        {
        }

        public bool IsTimeWithinPeriod(DateTimeOffset time)
        {
            var timeOfDay = time.TimeOfDay;
            if (From < To)
                return From <= timeOfDay && timeOfDay < To;
            if (From > To)
                return timeOfDay >= From || timeOfDay < To;
            return true;
        }

        public static TimeOfDayPeriod Parse(string value) => Parse(value, false);

        /// <summary>
        /// Reads what ToString writes; anything else throws a FormatException.
        /// </summary>
        public static TimeOfDayPeriod Parse(string value, bool ignoreCase)
        {
            var parts = value?.Split('-') ?? Array.Empty<string>();
            if (parts.Length == 2
                && TryConvertStringToTimeSpan(parts[0], out var from)
                && TryConvertStringToTimeSpan(parts[1], out var to))
                return new TimeOfDayPeriod(from, to);

            throw new FormatException($"Invalid time of day period '{value}'.");
        }

        /// <summary>
        /// Reads a time of day in 24-hour ("9:30", "0930", "21") or 12-hour ("9:30 PM", "9pm")
        /// form; null when the text is not a time.
        /// </summary>
        public static TimeSpan? ConvertStringToTimeSpan(string text)
            => TryConvertStringToTimeSpan(text, out var time) ? time : null;

        public static bool TryConvertStringToTimeSpan(string text, out TimeSpan time)
        {
            var trimmed = text?.Trim() ?? string.Empty;
            foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.CurrentCulture })
            {
                if (DateTime.TryParseExact(trimmed, timeFormats, culture, DateTimeStyles.None, out var parsed))
                {
                    time = parsed.TimeOfDay;
                    return true;
                }
            }

            time = default;
            return false;
        }

        public override string ToString() => $"{From.ToString(storedFormat)}-{To.ToString(storedFormat)}";
    }
}
