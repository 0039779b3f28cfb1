/*
 * Immutable record that bundles a project's identity, display settings, client, workspace, tasks
 * and a set of project permissions.
 */
namespace Weldeza.Shared.Models.AutoComplete;

public record ProjectDropDownDto(
    long Id,
    long? ServerId,
    string Name,
    bool? IsBillable,
    bool IsPinned,
    string Color,
    ClientDropDownDto Client,
    WorkspaceDropDownDto Workspace,
    List<TaskDropDownDto> Tasks,
    HashSet<ProjectPermission> Permissions);
