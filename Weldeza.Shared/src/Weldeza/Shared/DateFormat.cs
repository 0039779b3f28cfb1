using System;
using System.Linq;

namespace Weldeza.Shared
{
    /// <summary>
    /// How a date is shown, held as a .NET format string with day, month and year
    /// ("MM/dd/yyyy"). MonthDayFormat is the same without the year.
    /// </summary>
    public readonly struct DateFormat : IEquatable<DateFormat>
    {
        private static readonly string[] known =
            { "MM/dd/yyyy", "dd/MM/yyyy", "dd-MM-yyyy", "MM-dd-yyyy", "yyyy-MM-dd", "dd.MM.yyyy" };

        public string Format { get; }

        private DateFormat(string format)
        {
            Format = format;
        }

        /// <summary>
        /// Year part and its separator removed: "dd.MM.yyyy" gives "dd.MM", "yyyy-MM-dd" gives "MM-dd".
        /// </summary>
        public string MonthDayFormat
            => Format.StartsWith("yyyy") ? Format[5..] : Format[..^5];

        /// <summary>
        /// Accepts one of the known formats; with ignoreCase the server's spelling ("DD.MM.YYYY")
        /// matches too. Anything else throws.
        /// </summary>
        public static DateFormat Parse(string value, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var format = known.FirstOrDefault(f => string.Equals(f, value, comparison));
            return format != null ? new DateFormat(format) : throw new FormatException($"Unknown date format '{value}'.");
        }

        public bool Equals(DateFormat other) => Format == other.Format;

        public override bool Equals(object obj) => obj is DateFormat other && Equals(other);

        public override int GetHashCode() => Format?.GetHashCode() ?? 0;

        public static bool operator ==(DateFormat left, DateFormat right) => left.Equals(right);

        public static bool operator !=(DateFormat left, DateFormat right) => !left.Equals(right);

        public override string ToString() => Format;
    }
}
