/*
 * Converts TimeOnly to and from JSON strings. Writing uses the "O" format, for example
 * 13:45:00.0000000, and reading uses TimeOnly.Parse with the current culture.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldeza.Core.Services.DataManagement.Serialization;

public class TimeOnlyJsonConverter : JsonConverter<TimeOnly>
{
    public override TimeOnly Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => TimeOnly.Parse(reader.GetString());

    public override void Write(Utf8JsonWriter writer, TimeOnly value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString("O"));
}
