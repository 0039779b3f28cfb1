using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Weldeza.Shared.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsIgnoringCase(this string text, string value)
            => text?.Contains(value ?? string.Empty, StringComparison.OrdinalIgnoreCase) ?? false;

        /// <summary>
        /// "TimeOfDay" and "timeOfDay" give "time_of_day".
        /// </summary>
        public static string ToSnakeCase(this string text)
            => Regex.Replace(text, "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z])(?=[a-z])", "_$1$2").ToLowerInvariant();

        /// <summary>
        /// "time_of_day" gives "TimeOfDay".
        /// </summary>
        public static string ToPascalCase(this string text)
            => string.Concat(text.Split('_', StringSplitOptions.RemoveEmptyEntries)
                .Select(word => char.ToUpperInvariant(word[0]) + word[1..]));

        public static string ToSha256(this string text)
            => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        /// <summary>
        /// Splits the text and hands the n-th part to the n-th action; missing parts are passed as
        /// empty strings, extra parts are ignored.
        /// </summary>
        public static void SplitAssign(this string text, string separator, params Action<string>[] assignments)
        {
            var parts = text.Split(separator);
            for (var i = 0; i < assignments.Length; i++)
                assignments[i](i < parts.Length ? parts[i] : string.Empty);
        }

        /// <summary>
        /// Cuts the middle out of text longer than maxLength: "abcdefgh" with 5 gives "ab…gh".
        /// </summary>
        public static string EllipsizeMiddle(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            var head = maxLength / 2;
            var tail = maxLength - 1 - head;
            return text[..head] + "…" + text[^tail..];
        }
    }
}
