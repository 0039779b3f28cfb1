using System;
using System.Text.RegularExpressions;

namespace Weldeza.Shared
{
    /// <summary>
    /// Ensure.Argument: argument checks that throw ArgumentException (ArgumentNullException for
    /// nulls) naming the argument.
    /// </summary>
    public static class Ensure
    {
        public static class Argument
        {
            /// <summary>
            /// Accepts "#abc" or "#a1b2c3". The forms with four or eight digits are rejected.
            /// </summary>
            private static readonly Regex hexColor = new("^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$", RegexOptions.Compiled);

            public static void IsNotNull<T>(T value, string argumentName)
            {
                // For a non-nullable value type this check is never true. A Nullable<T> without a
                // value does throw.
                if (value == null)
                    throw new ArgumentNullException(argumentName);
            }

            public static void IsNotNullOrEmpty(string value, string argumentName)
            {
                IsNotNull(value, argumentName);
                // White space alone passes this check.
                if (value.Length == 0)
                    throw new ArgumentException("String cannot be empty.", argumentName);
            }

            public static void IsNotNullOrWhiteSpaceString(string value, string argumentName)
            {
                // Runs before the white-space check, so null gives ArgumentNullException rather
                // than ArgumentException.
                IsNotNull(value, argumentName);
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("String cannot be empty or only white space.", argumentName);
            }

            public static void IsValidEmail(Email email, string argumentName)
            {
                // The message uses ToString, so a null address shows as ''.
                if (!email.IsValid)
                    throw new ArgumentException($"'{email}' is not a valid email address.", argumentName);
            }

            public static void IsValidHexColor(string color, string argumentName)
            {
                IsNotNull(color, argumentName);
                if (!hexColor.IsMatch(color))
                    throw new ArgumentException($"'{color}' is not a valid hex color.", argumentName);
            }

            public static void IsDefinedDateTimeOffset(DateTimeOffset value, string argumentName)
            {
                // default(DateTimeOffset) counts as unset.
                if (value == default)
                    throw new ArgumentException("Date must be set.", argumentName);
            }

            public static void Satisfies(Func<bool> condition, string argumentName, string message)
            {
                // The condition is evaluated only here, once.
                if (!condition())
                    throw new ArgumentException(message, argumentName);
            }
        }
    }
}
