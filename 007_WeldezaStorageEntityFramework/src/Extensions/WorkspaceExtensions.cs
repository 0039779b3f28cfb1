using System;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class WorkspaceExtensions
    {
        /// <summary>
        /// Maps a feature to the permission that grants it. Any feature not listed throws
        /// NotSupportedException, so each new Feature value needs an arm here.
        /// </summary>
        public static bool IsFeatureAvailable(this Entities.Workspace workspace, Feature feature)
            => feature switch
            {
                Feature.StartTimeEntryWithProperties => canManageFavorites(workspace),
                Feature.SetFavoriteAsPublic => canSetFavoritesAsPublic(workspace),
                Feature.SplitTimeEntry => canSplitTimeEntry(workspace),
                Feature.CreateClient => canCreateClients(workspace),
                Feature.CreatePrivateProject => canCreatePrivateProject(workspace),
                Feature.CreatePublicProject => canCreatePublicProject(workspace),
                Feature.UpdateProjectPrivacy => canUpdateProjectPrivacy(workspace),
                Feature.CreateTag => canCreateTags(workspace),
                Feature.ViewTasks => canViewTasks(workspace),
                Feature.UseBillableRates => canUseBillableRates(workspace),
                _ => throw new NotSupportedException($"The feature '{feature}' is not supported in the current context.")
            };

        /// <summary>
        /// Gated by the organization's ViewTimeEntries permission, not by a workspace permission.
        /// It is false when the workspace has no organization loaded.
        /// </summary>
        private static bool canManageFavorites(Entities.Workspace workspace)
            => workspace.Organization?.Permissions.Contains(OrganizationPermission.ViewTimeEntries) ?? false;

        private static bool canSetFavoritesAsPublic(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CanSetFavoritePublic);

        /// <summary>
        /// An organization-level permission like favorites; a null Organization gives false instead
        /// of throwing.
        /// </summary>
        private static bool canSplitTimeEntry(Entities.Workspace workspace)
            => workspace.Organization?.Permissions.Contains(OrganizationPermission.SplitTimeEntries) ?? false;

        private static bool canCreateClients(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreateClient);

        private static bool canCreatePrivateProject(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreatePrivateProjects);

        private static bool canCreatePublicProject(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreatePublicProjects);

        private static bool canUpdateProjectPrivacy(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.UpdatePrivacy);

        private static bool canCreateTags(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.CreateTags);

        private static bool canViewTasks(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.ReadTasks);

        private static bool canUseBillableRates(Entities.Workspace workspace)
            => workspace.Permissions.Contains(WorkspacePermission.UseBillableRates);
    }
}
