/*
 * Converts a Project into a ProjectDropDownDto, reusing the client and workspace dropdown
 * conversions for its nested parts.
 */
using Weldeza.Shared.Models.AutoComplete;
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Extensions;

public static class ProjectExtensions
{
    /// <summary>
    /// The task list always starts empty. A missing Client maps to null, while Workspace must be
    /// non-null because it is converted directly.
    /// </summary>
    public static ProjectDropDownDto ToProjectDropDownDto(this Project project)
        => new ProjectDropDownDto(
            project.Id,
            project.ServerId,
            project.Name,
            project.IsBillable,
            project.IsPinned,
            project.Color,
            project.Client?.ToClientDropDownDto(),
            project.Workspace.ToWorkspaceDropDownDto(),
            new List<TaskDropDownDto>(),
            project.Permissions);
}
