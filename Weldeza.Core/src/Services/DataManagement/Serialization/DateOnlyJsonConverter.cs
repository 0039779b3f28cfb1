/*
 * Converts DateOnly to and from JSON strings: reading parses a date-time string and keeps only its
 * date, and writing uses the round-trip "O" format, for example 2020-01-31.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldeza.Core.Services.DataManagement.Serialization;

public sealed class DateOnlyJsonConverter : JsonConverter<DateOnly>
{
    public override DateOnly Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => DateOnly.FromDateTime(reader.GetDateTime());

    public override void Write(Utf8JsonWriter writer, DateOnly value, JsonSerializerOptions options)
    {
        var stringValue = value.ToString("O");
        writer.WriteStringValue(stringValue);
    }
}
