/*
 * Actions that a workspace's Permissions array can grant, from creating projects, clients and tags
 * to using billable rates.
 */
namespace Weldeza.Shared.Models
{
    public enum WorkspacePermission
    {
        CreatePrivateProjects,
        CreatePublicProjects,
        CreateClients,
        CreateTags,
        SetFavoritesAsPublic,
        PinProjects,
        UpdateProjectPrivacy,
        ViewTasks,
        UseBillableRates
    }
}
