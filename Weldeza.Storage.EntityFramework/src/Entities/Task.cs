using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// A task of a project. Tasks are not edited locally, so the server copy wins outright.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Task : IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncPushable, ISyncable<INetworkingTask>
    {
        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }

        public long WorkspaceId { get; set; }
        public Workspace Workspace { get; set; }
        public long ProjectId { get; set; }
        public Project Project { get; set; }

        /// <summary>
        /// This is false when the Workspace navigation is not loaded.
        /// </summary>
        public bool IsInaccessible => Workspace?.IsInaccessible ?? false;
        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        // reverse navigation
        public List<TimeEntry> TimeEntries { get; set; } = new List<TimeEntry>();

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
        /// The project and the workspace must already be in the sync cache.
        /// </summary>
        public void SaveSyncResult(INetworkingTask entity, SyncTransientEntitiesCache syncCache)
        {
            ServerId = entity.Id;
            At = entity.At;
            Name = entity.Name;
            IsActive = entity.Active;
            // Both ids are required. Workspaces and projects must be saved before their tasks.
            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);
            // ProjectId is not nullable, so a task without a local project cannot be stored.
            ProjectId = syncCache.GetProjectLocalId(entity.ProjectId);
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;

            LastSyncErrorMessage = null;
            SyncStatus = SyncStatus.InSync;
        }
    }
}
