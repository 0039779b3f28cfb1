/*
 * Converts WeekDaysCollection to and from JSON strings with the type's own Parse and ToString, so
 * the two must agree on one text format.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services.DataManagement.Serialization;

public class WeekDaysCollectionJsonConverter : JsonConverter<WeekDaysCollection>
{
    /// <summary>
    /// reader.GetString requires a JSON string token.
    /// </summary>
    public override WeekDaysCollection Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => WeekDaysCollection.Parse(reader.GetString());

    public override void Write(Utf8JsonWriter writer, WeekDaysCollection value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}
