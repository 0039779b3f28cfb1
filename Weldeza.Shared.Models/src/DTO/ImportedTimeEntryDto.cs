/*
 * Holds one imported time entry whose fields may each be missing.
 */
using System;
using System.Linq;

namespace Weldeza.Shared.Models.DTO;

public class ImportedTimeEntryDto
{
    public string Description { get; set; }

    public DateOnly? StartDate { get; set; }

    public TimeOnly? StartTime { get; set; }
    
    public TimeSpan? Duration { get; set; }

    public bool? IsBillable { get; set; }

    public string ProjectName { get; set; }

    public string ClientName { get; set; }

    public string TaskName { get; set; }

    public string[] TagNames { get; set; }

    /// <summary>
    /// True when start date, time and duration are all present, or any project, task or client
    /// name, or any tag name, is non-blank; a null TagNames counts as no tags, and Description or
    /// IsBillable alone gives false.
    /// </summary>
    public bool HasAnyData =>
        (StartDate is not null && StartTime is not null && Duration is not null) ||
        (!string.IsNullOrWhiteSpace(ProjectName) || !string.IsNullOrWhiteSpace(TaskName) || !string.IsNullOrWhiteSpace(ClientName)) ||
        (TagNames?.Any(name => !string.IsNullOrWhiteSpace(name)) ?? false);
}
