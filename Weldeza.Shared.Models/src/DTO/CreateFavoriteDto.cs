/*
 * Defines the immutable input for creating a favorite, plus a factory that builds one from an
 * existing time entry.
 */
using System.Collections.Generic;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO;

public record CreateFavoriteDto(
    string Description,
    bool IsBillable,
    bool IsPublic,
    long WorkspaceId,
    long? ProjectId,
    long? TaskId,
    IEnumerable<long> TagsIds,
    FavoriteCreationOrigin CreationOrigin)
{ 
    /// <summary>
    /// Takes description, billability, workspace, project, task and tag ids from the entry, but
    /// always sets IsPublic to false; the caller supplies the origin.
    /// </summary>
    public static CreateFavoriteDto FromTimeEntry(TimeEntry timeEntry, FavoriteCreationOrigin origin) =>
        new CreateFavoriteDto(
            timeEntry.Description,
            timeEntry.IsBillable,
            false,
            timeEntry.WorkspaceId,
            timeEntry.ProjectId,
            timeEntry.TaskId,
            timeEntry.TagsIds,
            origin);
}
