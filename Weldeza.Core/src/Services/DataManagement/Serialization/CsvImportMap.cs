/*
 * Maps CSV columns, identified by header name, onto imported time entry fields. Every column is
 * optional, and the duration, billable and tags columns are turned into typed values by the
 * converters below.
 */
using System;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using Weldeza.Core.Conversions;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Services.DataManagement.Serialization;

public class CsvImportMap : ClassMap<ImportedTimeEntryDto>
{
    public CsvImportMap()
    {
        Map(m => m.Description, true).Name("Description").Optional();
        Map(m => m.StartDate, true).Name("Start date").Optional();
        Map(m => m.StartTime, true).Name("Start time").Optional();
        Map(m => m.ProjectName, true).Name("Project").Optional();
        Map(m => m.ClientName, true).Name("Client").Optional();
        Map(m => m.TaskName, true).Name("Task").Optional();
        Map(m => m.Duration, true).Name("Duration").Optional().Convert(convertDuration);
        Map(m => m.IsBillable, true).Name("Billable").Optional().Convert(convertBillable);
        Map(m => m.TagNames, true).Name("Tags").Optional().Convert(convertTags);
    }

    /// <summary>
    /// A null field gives a null duration; any other text is left to DurationStringConversion,
    /// which may also return null.
    /// </summary>
    private TimeSpan? convertDuration(ConvertFromStringArgs row)
    {
        var rawConvertedDurationString = row.Row.GetField<string>("Duration");

        if (rawConvertedDurationString == null)
            return null;

        return DurationStringConversion.TryConvertToTimeSpan(rawConvertedDurationString);
    }

    /// <summary>
    /// Splits on commas, trims each part and drops empty ones, so "a, b,,c" gives ["a","b","c"]; a
    /// null field gives an empty array.
    /// </summary>
    private string[] convertTags(ConvertFromStringArgs row)
        => row.Row.GetField<string>("Tags")?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)?.ToArray() ?? Array.Empty<string>();

    /// <summary>
    /// Compared in lower case, so "Yes" or "Y" give true, any other text such as "no" gives false,
    /// and a null field gives null.
    /// </summary>
    private bool? convertBillable(ConvertFromStringArgs row)
    {
        var rawProBillableValue = row.Row.GetField<string>("Billable");

        if (rawProBillableValue == null)
            return null;

        return rawProBillableValue.ToLowerInvariant() switch
        {
            "yes" or "y" => true,
            _ => false,
        };
    }
}
