using System;

namespace Weldeza.Shared.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool IsInRange<T>(this T value, T min, T max) where T : IComparable<T>
            => value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;

        /// <summary>
        /// A missing value is never in range.
        /// </summary>
        public static bool IsInRange<T>(this T? value, T min, T max) where T : struct, IComparable<T>
            => value.HasValue && value.Value.IsInRange(min, max);

        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
            => value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
    }
}
