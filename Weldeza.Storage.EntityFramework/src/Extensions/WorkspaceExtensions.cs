/*
 * Decides whether a workspace offers a feature by checking permission sets that came from the
 * server. Favorites and time-entry splitting use the organization's permissions. Every other
 * mapped feature uses the workspace's own permissions. The answer is only as current as the
 * permissions stored by the last sync, so callers need the Organization and Permissions loaded.
 * Otherwise the organization-based checks return false.
 */
using System;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class WorkspaceExtensions
    {
        /// <summary>
        /// Each feature maps to exactly one permission. A feature value with no mapping throws
        /// NotSupportedException instead of returning false, so a newly added Feature value must be
        /// given a case here.
        /// </summary>
        public static bool IsFeatureAvailable(this Entities.Workspace workspace, Feature feature)
            => feature switch
            {
                Feature.Favorites => canManageFavorites(workspace),
                Feature.SetFavoritesAsPublic => canSetFavoritesAsPublic(workspace),
                Feature.SplitTimeEntry => canSplitTimeEntry(workspace),
                Feature.CreateClients => canCreateClients(workspace),
                Feature.CreatePrivateProjects => canCreatePrivateProject(workspace),
                Feature.CreatePublicProjects => canCreatePublicProject(workspace),
                Feature.UpdateProjectPrivacy => canUpdateProjectPrivacy(workspace),
                Feature.CreateTags => canCreateTags(workspace),
                Feature.Tasks => canViewTasks(workspace),
                Feature.Billable => canUseBillableRates(workspace),
                _ => throw new NotSupportedException($"The feature '{feature}' is not supported in the current context.")
            };

        /// <summary>
        /// Gated by the organization's ManageFavorites permission, not by a workspace permission.
        /// It is false when the workspace has no organization loaded.
        /// </summary>
        private static bool canManageFavorites(Entities.Workspace workspace)
            => workspace.Organization?.Permissions.Contains(OrganizationPermission.ManageFavorites) ?? false;

        /// <summary>
        /// Unlike managing favorites, making a favorite public is gated by a workspace permission.
        /// </summary>
        private static bool canSetFavoritesAsPublic(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.SetFavoritesAsPublic);

        /// <summary>
        /// Like favorites, splitting is an organization permission and returns false when
        /// Organization is null.
        /// </summary>
        private static bool canSplitTimeEntry(Entities.Workspace workspace)
            => workspace.Organization?.Permissions.Contains(OrganizationPermission.SplitTimeEntry) ?? false;

        /// <summary>
        /// Creating clients depends only on the workspace's own permission set.
        /// </summary>
        private static bool canCreateClients(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreateClients);

        /// <summary>
        /// Private and public project creation are two separate permissions. A workspace may allow
        /// one without the other.
        /// </summary>
        private static bool canCreatePrivateProject(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreatePrivateProjects);

        private static bool canCreatePublicProject(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreatePublicProjects);

        /// <summary>
        /// Changing privacy is a third permission, separate from either create permission.
        /// </summary>
        private static bool canUpdateProjectPrivacy(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.UpdateProjectPrivacy);

        private static bool canCreateTags(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreateTags);

        /// <summary>
        /// Viewing tasks and using billable rates are also plain workspace permission lookups.
        /// </summary>
        private static bool canViewTasks(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.ViewTasks);

        private static bool canUseBillableRates(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.UseBillableRates);
    }
}
