/*
 * Actions that a project's Permissions array can grant: update, remove or archive.
 */
namespace Weldeza.Shared.Models;

public enum ProjectPermission
{
    UpdateProject,
    RemoveProject,
    ArchiveProject
}
