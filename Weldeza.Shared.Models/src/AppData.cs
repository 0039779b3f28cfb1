/*
 * Wraps a stored key and text value, turning the text into typed values on read and building it
 * from typed values through From. Each reader parses Value with the framework parser and throws on
 * text it cannot parse. The nullable readers return null only when Value is null. Dates travel as
 * Unix milliseconds in both directions, so From and the date readers must stay paired.
 */
using System;
using System.Globalization;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models
{
    public partial record AppData(string Key, string Value)
    {
        public int AsInt() => int.Parse(Value);

        /// <summary>
        /// Null Value gives null. Any other text, empty included, goes to long.Parse and throws if
        /// it is not a number.
        /// </summary>
        public long? AsNullableLong()
            => HasValue
                ? long.Parse(Value)
                : (long?)null;

        public bool AsBool() => bool.Parse(Value);

        public T AsEnum<T>() where T : struct, Enum
            => Value.Parse<T>(true);

        public long AsLong() => long.Parse(Value);

        /// <summary>
        /// Value is read as milliseconds since the Unix epoch in UTC, so "1000" gives the epoch
        /// plus one second at offset zero, whatever offset was written.
        /// </summary>
        public DateTimeOffset AsDateTimeOffset()
            => DateTimeOffset.FromUnixTimeMilliseconds(AsLong());

        public DateTimeOffset? AsNullableDateTimeOffset()
            => HasValue
                ? DateTimeOffset.FromUnixTimeMilliseconds(AsLong())
                : (DateTimeOffset?)null;

        public Guid? AsNullableGuid()
            => HasValue
                ? Guid.Parse(Value)
                : (Guid?)null;

        /// <summary>
        /// Only null counts as missing; an empty string counts as a value and makes the parsing
        /// readers throw.
        /// </summary>
        public bool HasValue => Value is not null;

        /// <summary>
        /// The enum member's name becomes the key text.
        /// </summary>
        public static AppData From<T>(AppDataKey key, T value)
            => AppData.From(key.ToString(), value);

        /// <summary>
        /// Writes what the As* readers parse: a DateTimeOffset as Unix milliseconds, anything else
        /// as invariant text, null as null.
        /// </summary>
        public static AppData From<T>(string key, T value)
            => new(key, value switch
            {
                null => null,
                DateTimeOffset date => date.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            });
    }
}
