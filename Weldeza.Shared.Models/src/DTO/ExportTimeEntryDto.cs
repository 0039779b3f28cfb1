/*
 * Turns a TimeEntry into flat export text fields, with dates as "yyyy-MM-dd", times as "HH:mm:ss"
 * and the duration as total hours, minutes and seconds.
 */
using System;
using System.Linq;

namespace Weldeza.Shared.Models.DTO;

public record ExportTimeEntryDto(
    string Description,
    string StartDate,
    string StartTime,
    string EndDate,
    string EndTime,
    string Duration,
    bool IsBillable,
    string ProjectName,
    string ClientName,
    string TaskName,
    string[] TagNames)
{
    public static ExportTimeEntryDto FromTimeEntry(TimeEntry timeEntry)
    {
        const string dateFormat = "yyyy-MM-dd";
        const string timeFormat = "HH:mm:ss";
        // Duration is read as seconds and must be set for the conversion to succeed.
        var duration = TimeSpan.FromSeconds((double)timeEntry.Duration!);
        var startDateTime = timeEntry.Start.LocalDateTime;
        // The end is computed on the offset value before converting to local time, so the end date
        // can fall on a later day than the start.
        var endDateTime = timeEntry.Start.Add(duration).LocalDateTime;

        return new ExportTimeEntryDto(
            timeEntry.Description,
            startDateTime.ToString(dateFormat),
            startDateTime.ToString(timeFormat),
            endDateTime.ToString(dateFormat),
            endDateTime.ToString(timeFormat),
            $"{(int)duration.TotalHours:D2}:{duration:mm}:{duration:ss}",
            timeEntry.IsBillable,
            timeEntry.Project?.Name,
            timeEntry.Project?.Client?.Name,
            timeEntry.Task?.Name,
            timeEntry.Tags.Select(t => t.Name).ToArray());
    }
}
