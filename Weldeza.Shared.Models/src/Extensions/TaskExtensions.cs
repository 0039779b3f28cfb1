/*
 * Flattens a Task and its optional Project and Workspace into a TaskDropDownDto for dropdown
 * lists.
 */
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Shared.Models.Extensions;

public static class TaskExtensions
{
    /// <summary>
    /// When Project or Workspace is null, their names and the color become empty strings, and
    /// billability and client become null.
    /// </summary>
    public static TaskDropDownDto ToTaskDropDownDto(this Task task)
        => new TaskDropDownDto(
            task.Id,
            task.Name,
            task.ProjectId,
            task.Project?.Name ?? "",
            task.Project?.Color ?? "",
            task.Project?.IsBillable,
            task.WorkspaceId,
            task.Workspace?.Name ?? "",
            task.Project?.Client?.ToClientDropDownDto());
}
