/*
 * Holds a client row that is kept in step with its server copy. The sync code calls SaveSyncResult
 * to take the server's values and map the workspace server id to a local id through the sync
 * cache. It calls PushFailed to record why a push was rejected. There is no backup or per-property
 * state, so every sync overwrites the local fields with the server's.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// The ServerId index is not unique, unlike the one on Organization.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Client : IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncPushable, IUniqueNameEntity, ISyncable<INetworkingClient>
    {
        public Client() { }

        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; } = null!;
        public long WorkspaceId { get; set; }

        // co-relations
        public bool IsInaccessible => Workspace.IsInaccessible;
        public bool IsArchived { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public Workspace Workspace { get; set; } = null!;

        // reverse navigation
        public List<Project> Projects { get; set; } = null!;

        // Syncing properties
        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Only the error and overall status change; the client's data is left as it was, ready for
        /// a later retry.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
        }

        /// <summary>
        /// The server wins on every field here; nothing is merged. The workspace must already be in
        /// the sync cache for GetWorkspaceLocalId to resolve it.
        /// </summary>
        public void SaveSyncResult(INetworkingClient entity, SyncTransientEntitiesCache syncCache)
        {
            ServerId = entity.Id;
            At = entity.At;

            Name = entity.Name;
            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);
            IsArchived = entity.Archived;
            // Deletion comes from whether the server sent a deletion time, e.g. any non-null
            // ServerDeletedAt gives IsDeleted true.
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;

            // A successful result clears any error left by an earlier failed push.
            LastSyncErrorMessage = null;
            SyncStatus = SyncStatus.InSync;
        }
    }
}
