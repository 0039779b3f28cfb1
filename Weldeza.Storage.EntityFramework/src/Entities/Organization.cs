/*
 * Holds an organization row that is only ever received from the server. SaveSyncResult overwrites
 * every field with the server's values, including the permission set. PushFailed records an error
 * message and a failed status. The Workspaces list links to this row's workspaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// A unique ServerId means one server organization can never be stored as two local rows.
    /// </summary>
    [Index(nameof(ServerId), IsUnique = true)]
    internal class Organization : IServerEntity, ISyncable<INetworkingOrganization>
    {
        public Organization() { }

        // Local properties
        public long Id { get; set; }

        // Shared properties
        public long? ServerId { get; set; }
        public string Name { get; set; }

        // Unmodifiable properties
        public bool IsInaccessible { get; set; }
        public DateTimeOffset At { get; set; }

        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        // Syncing properties
        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        public HashSet<OrganizationPermission> Permissions { get; set; } = new HashSet<OrganizationPermission>();

        public List<Workspace> Workspaces { get; set; } = null!;

        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
        }

        /// <summary>
        /// Server values win on every field. Clearing IsInaccessible makes a fetched organization
        /// accessible again.
        /// </summary>
        public void SaveSyncResult(INetworkingOrganization entity, SyncTransientEntitiesCache syncCache)
        {
            ServerId = entity.Id;
            At = entity.At;

            Name = entity.Name;
            IsInaccessible = false;
            // IsDeleted is true whenever the server sent any deletion time.
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;

            LastSyncErrorMessage = null;
            SyncStatus = SyncStatus.InSync;

            // The local permission set is replaced by the server's; the workspace feature checks
            // read it.
            Permissions = entity.Permissions.ToHashSet();
        }
    }
}
