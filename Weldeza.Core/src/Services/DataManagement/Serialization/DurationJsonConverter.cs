/*
 * Converts nullable durations to and from JSON strings, reading through DurationStringConversion
 * and writing TimeSpan's default text form, for example 01:30:00.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldeza.Core.Services.DataManagement.Serialization;

using DurationStringConversion = Weldeza.Core.Conversions.DurationStringConversion;

internal class DurationJsonConverter : JsonConverter<TimeSpan?>
{
    public override TimeSpan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => DurationStringConversion.TryConvertToTimeSpan(reader.GetString());

    /// <summary>
    /// A null value writes an empty string, because ToString on an empty Nullable returns "".
    /// </summary>
    public override void Write(Utf8JsonWriter writer, TimeSpan? value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}
