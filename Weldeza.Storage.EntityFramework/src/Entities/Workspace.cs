/*
 * Local workspace row that mirrors a server workspace, held unique by ServerId through the index.
 * It links to the workspace's time entries, tags, projects, clients, tasks, favorites, and user
 * accounts and groups. SaveSyncResult copies the server model over the row, maps the organization
 * id through the sync cache and recomputes the required-field flags from the time entry
 * constraints. PushFailed only records the error and the failed status.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Entities
{
    [Index(nameof(ServerId), IsUnique = true)]
    internal class Workspace : IServerEntity, IDatabaseSyncable, ISyncPushable, ISyncable<INetworkingWorkspace>
    {
        public string Name { get; set; } = null;

        public long Id { get; set; }

        public long? ServerId { get; set; }

        public DateTimeOffset At { get; set; }

        public string LogoUrl { get; set; } = null;

        public Organization Organization { get; set; } = null;

        public bool ProjectsBillableByDefault { get; set; }

        public bool ProjectsEnforceBillable { get; set; }

        public bool IsProjectRequired { get; set; }

        public bool IsTaskRequired { get; set; }

        public bool IsTagRequired { get; set; }

        public bool IsDescriptionRequired { get; set; }

        /// <summary>
        /// SaveSyncResult resets this to false whenever server data for the workspace is saved.
        /// </summary>
        public bool IsInaccessible { get; set; }

        /// <summary>
        /// Derived in SaveSyncResult from whether ServerDeletedAt has a value.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTimeOffset? ServerDeletedAt { get; set; }

        public bool HideStartEndTimes { get; set; }

        public long? OrganizationId { get; set; }

        /// <summary>
        /// Navigation lists initialized to null stay null until assigned or loaded, while
        /// UserAccounts and UserAccountGroups start as empty lists.
        /// </summary>
        public List<TimeEntry> TimeEntries { get; set; } = null;

        public List<Tag> Tags { get; set; } = null;

        public List<Project> Projects { get; set; } = null;

        public List<Client> Clients { get; set; } = null;

        public List<UserAccount> UserAccounts { get; set; } = [];

        public List<UserAccountGroup> UserAccountGroups { get; set; } = [];

        public List<Task> Tasks { get; set; } = null;

        public List<Favorite> Favorites { get; set; } = null;

        public DateTimeOffset? UsersLastFetchedAt { get; set; }

        public SyncStatus SyncStatus { get; set; }

        public string LastSyncErrorMessage { get; set; }

        public HashSet<WorkspacePermission> Permissions { get; set; } = new();

        public HashSet<WorkspaceFeatureId> Features { get; set; } = new();

        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
        }

        public void SaveSyncResult(INetworkingWorkspace entity, SyncTransientEntitiesCache syncCache)
        {
            ServerId = entity.Id;
            At = entity.At;
            Name = entity.Name;
            LogoUrl = entity.LogoUrl;

            // A missing local organization is tolerated only during the initial sync, where
            // OrganizationId becomes null. In later syncs the exception filter does not match, so
            // the exception leaves SaveSyncResult.
            try
            {
                OrganizationId = syncCache.GetOrganizationLocalId(entity.OrganizationId);
            }
            catch (LocalEntityMissingDuringSyncException) when (syncCache.IsInitialSync)
            {
                OrganizationId = null;
            }
            
            // A null billable setting from the server counts as false, as does a null
            // HideStartEndTimes below.
            ProjectsBillableByDefault = entity.ProjectsBillableByDefault ?? false;
            ProjectsEnforceBillable = entity.ProjectsEnforceBillable ?? false;
            IsInaccessible = false;
            // Any deletion timestamp marks the row deleted, and a null timestamp clears the flag
            // again.
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;
            LastSyncErrorMessage = null;
            SyncStatus = SyncStatus.InSync;
            HideStartEndTimes = entity.HideStartEndTimes ?? false;
            // Replaces the whole permission set with a new one, and duplicate values collapse into
            // one entry.
            Permissions = entity.Permissions.ToHashSet();

            updateTimeEntryConstraints(entity.TimeEntryConstraints);
        }

        /// <summary>
        /// Each required flag is true only when the constraints object exists,
        /// TimeEntryConstraintsEnabled is true, and the matching field flag is true. For example,
        /// enabled true with TagPresent true gives IsTagRequired true, while TagPresent true with
        /// enabled false, or with null constraints, gives false. Null flags count as false.
        /// </summary>
        private void updateTimeEntryConstraints(TimeEntryConstraints constraints)
        {
            var constraintsEnabled = constraints?.TimeEntryConstraintsEnabled ?? false;
            IsDescriptionRequired = constraintsEnabled && (constraints?.DescriptionPresent ?? false);
            IsProjectRequired = constraintsEnabled && (constraints?.ProjectPresent ?? false);
            IsTaskRequired = constraintsEnabled && (constraints?.TaskPresent ?? false);
            IsTagRequired = constraintsEnabled && (constraints?.TagPresent ?? false);
        }
    }
}
