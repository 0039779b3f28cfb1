/*
 * Converts TimeOfDayPeriod to and from JSON strings using the type's own Parse and ToString, so
 * the text it writes must be readable by Parse.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldeza.Shared;

namespace Weldeza.Core.Services.DataManagement.Serialization;

internal class TimeOfDayPeriodJsonConverter : JsonConverter<TimeOfDayPeriod>
{
    /// <summary>
    /// reader.GetString requires a JSON string token.
    /// </summary>
    public override TimeOfDayPeriod Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => TimeOfDayPeriod.Parse(reader.GetString());

    public override void Write(Utf8JsonWriter writer, TimeOfDayPeriod value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}
