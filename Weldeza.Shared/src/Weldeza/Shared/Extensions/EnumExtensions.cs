using System;

namespace Weldeza.Shared.Extensions
{
    public static class EnumExtensions
    {
        public static TEnum Parse<TEnum>(this string value, bool ignoreCase) where TEnum : struct, Enum
            => Enum.Parse<TEnum>(value, ignoreCase);

        /// <summary>
        /// Case-insensitive; false for text that names no member.
        /// </summary>
        public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum : struct, Enum
            => Enum.TryParse(value, true, out result) && Enum.IsDefined(result);
    }
}
