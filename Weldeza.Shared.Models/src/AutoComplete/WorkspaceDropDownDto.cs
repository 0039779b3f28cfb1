/*
 * Immutable record that holds a workspace's identifier, name, logo URL and permission set.
 */
namespace Weldeza.Shared.Models.AutoComplete;

public record WorkspaceDropDownDto(
    long Id,
    string Name,
    string LogoUrl,
    HashSet<WorkspacePermission> Permissions);
