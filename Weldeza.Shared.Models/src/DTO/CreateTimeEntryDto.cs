/*
 * Holds the values needed to create a time entry. Its factory method takes optional arguments,
 * turns a TimeSpan duration into whole seconds and replaces missing id lists with empty arrays.
 */
#nullable enable

using System;
using System.Collections.Generic;
using AutoMapper;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Interfaces;

namespace Weldeza.Shared.Models.DTO;

/// <summary>
/// Duration is a count of seconds, or null when none was given.
/// </summary>
public record CreateTimeEntryDto(
    string Description,
    DateTimeOffset Start,
    long? Duration,
    bool IsBillable,
    long WorkspaceId,
    long? ProjectId,
    long? TaskId,
    IEnumerable<long> TagsIds,
    IEnumerable<long> SharedWithUsersServerIds,
    ITimeEntryContext? TimeEntryContext = null
)
{
    /// <summary>
    /// Defaults give a non-billable entry with no project, task, tags, sharing or duration. The int
    /// cast truncates the duration, so 90.7 seconds becomes 90, while a null duration stays null.
    /// </summary>
    public static CreateTimeEntryDto From(
        long workspaceId,
        string description,
        DateTimeOffset start,
        bool isBillable = false,
        long? projectId = null,
        long? taskId = null,
        IEnumerable<long>? tagsIds = null,
        IEnumerable<long>? sharedWithUsersServerIds = null,
        TimeSpan? duration = null,
        ITimeEntryContext? timeEntryContext = null)
        => new CreateTimeEntryDto(
            description,
            start,
            (int?)duration?.TotalSeconds,
            isBillable,
            workspaceId,
            projectId,
            taskId,
            tagsIds ?? Array.Empty<long>(),
            sharedWithUsersServerIds ?? Array.Empty<long>(),
            timeEntryContext);
}
