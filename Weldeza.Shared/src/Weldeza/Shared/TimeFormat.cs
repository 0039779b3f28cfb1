using System;
using System.Linq;

namespace Weldeza.Shared
{
    /// <summary>
    /// How a time of day is shown. Stored by name; Format is the .NET format string.
    /// </summary>
    public readonly struct TimeFormat : IEquatable<TimeFormat>
    {
        public static TimeFormat TwelveHoursFormat { get; } = new(nameof(TwelveHoursFormat), "h:mm tt");

        public static TimeFormat TwentyFourHoursFormat { get; } = new(nameof(TwentyFourHoursFormat), "H:mm");

        private static readonly TimeFormat[] all = { TwelveHoursFormat, TwentyFourHoursFormat };

        private readonly string name;

        public string Format { get; }

        private TimeFormat(string name, string format)
        {
            this.name = name;
            Format = format;
        }

        /// <summary>
        /// Takes a name written by ToString, or one of the format strings itself (compared
        /// exactly, since "h" and "H" differ). Anything else throws.
        /// </summary>
        public static TimeFormat Parse(string value, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var known = all.Where(f => string.Equals(f.name, value, comparison) || f.Format == value).ToArray();
            return known.Length > 0 ? known[0] : throw new FormatException($"Unknown time format '{value}'.");
        }

        public bool Equals(TimeFormat other) => Format == other.Format;

        public override bool Equals(object obj) => obj is TimeFormat other && Equals(other);

        public override int GetHashCode() => Format?.GetHashCode() ?? 0;

        public static bool operator ==(TimeFormat left, TimeFormat right) => left.Equals(right);

        public static bool operator !=(TimeFormat left, TimeFormat right) => !left.Equals(right);

        public override string ToString() => name;
    }
}
