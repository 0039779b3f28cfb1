using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// A tag of a workspace. Tags keep no backups, so the server copy wins outright.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Tag : IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncPushable, ISyncable<INetworkingTag>, IUniqueNameEntity
    {
        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }

        public long WorkspaceId { get; set; }
        public Workspace Workspace { get; set; }

        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        // reverse navigation
        public List<TimeEntry> TimeEntries { get; set; } = new List<TimeEntry>();
        public List<Favorite> Favorites { get; set; } = new List<Favorite>();

        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// There are no per-property statuses to roll back.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
        }

        /// <summary>
        /// Every field is overwritten. A local Name change not yet pushed is lost.
        /// </summary>
        public void SaveSyncResult(INetworkingTag entity, SyncTransientEntitiesCache syncCache)
        {
            ServerId = entity.Id;
            At = entity.At;
            Name = entity.Name;
            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);
            // Deletion follows the server timestamp only.
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;

            LastSyncErrorMessage = null;
            // This is set unconditionally, because tags keep no pending local edits.
            SyncStatus = SyncStatus.InSync;
        }
    }
}
