/*
 * Maps a workspace to the dropdown DTO, copying its id, name, logo URL and permissions.
 */
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Shared.Models.Extensions;

public static class WorkspaceExtensions
{
    public static WorkspaceDropDownDto ToWorkspaceDropDownDto(this Workspace workspace)
        => new(workspace.Id, workspace.Name, workspace.LogoUrl, workspace.Permissions);
}
