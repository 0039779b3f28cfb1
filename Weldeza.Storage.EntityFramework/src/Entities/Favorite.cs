/*
 * Keeps a favorite locally and moves it through the sync cycle. IsDeleted is the only field with
 * its own per-property sync status and backup. PrepareForSyncing moves a pending IsDeleted from
 * SyncNeeded to Syncing before a push. PushFailed moves it back, and UpdateSucceeded marks it
 * InSync. SaveSyncResult resolves IsDeleted with a three-way merge, copies every other field from
 * the server, and turns server ids for workspace, project, task and tags into local ids through
 * the sync cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// Represents a favorite that can be synced with the remote server.
    /// The favorite can either be in-sync with the remote server, or have local modifications that
    /// are intended to be applied to the remote server once the sync process completes.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Favorite : IDeletableEntity, IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncUpdatable, ISyncable<INetworkingFavorite>
    {
        public Favorite() { }

        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }
        public long WorkspaceId { get; set; }
        public string Description { get; set; }
        public bool IsBillable { get; set; }
        public bool IsPublic { get; set; }
        public long? ProjectId { get; set; }
        public Project Project { get; set; }
        public long? TaskId { get; set; }
        public Task Task { get; set; }
        public int Rank { get; set; }

        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        /// <summary>
        /// This is the backup value for the IsDeleted merge in SaveSyncResult.
        /// </summary>
        public bool IsDeletedBackup { get; set; }

        /// <summary>
        /// This is the only status that changePropertiesSyncStatus moves, and the only one that
        /// hasAtLeastOneDirtyProperty reads.
        /// </summary>
        public PropertySyncStatus IsDeletedSyncStatus { get; set; }

        // Syncing properties
        public bool IsInaccessible { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public string? LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Run before a push. Marking only SyncNeeded properties as Syncing lets UpdateSucceeded
        /// and PushFailed later tell pushed edits apart from edits made during the push.
        /// </summary>
        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.SyncNeeded, toStatus: PropertySyncStatus.Syncing);
        }

        /// <summary>
        /// IsDeleted goes from Syncing back to SyncNeeded, so the next push sends it again.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.Syncing, toStatus: PropertySyncStatus.SyncNeeded);
        }

        public void SaveSyncResult(INetworkingFavorite entity, SyncTransientEntitiesCache syncCache)
        {
            // Read before any field is written, because SyncStatus itself is overwritten at the
            // end of the method.
            var wasSyncing = SyncStatus == SyncStatus.SyncNeeded;

            ServerId = entity.Id;
            At = entity.At;

            // ThreeWayMerge.Resolve takes IsDeleted's status, its local value, its backup and the
            // server's deletion flag, and returns the pair that is written back.
            ServerDeletedAt = entity.ServerDeletedAt;
            (IsDeletedSyncStatus, IsDeleted) =
                ThreeWayMerge.Resolve(
                    currentSyncStatus: IsDeletedSyncStatus,
                    currentLocalValue: IsDeleted,
                    backupValue: IsDeletedBackup,
                    serverValue: entity.ServerDeletedAt.HasValue);

            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);

            Description = entity.Description;
            IsBillable = entity.IsBillable;
            IsPublic = entity.IsPublic;
            Rank = entity.Rank;

            // Reset first, so the flag is true only if one of the lookups below fails.
            IsInaccessible = false;
            try
            {
                ProjectId = entity.ProjectId is not null
                    ? syncCache.GetProjectLocalId(entity.ProjectId.Value)
                    : null;
            }
            catch (LocalEntityMissingDuringSyncException)
            {
                // Outside the initial sync, a missing local project is an error and is rethrown.
                // During the initial sync, the favorite is kept without its project and marked
                // inaccessible.
                if (!syncCache.IsInitialSync)
                    throw;

                ProjectId = null;
                IsInaccessible = true;
            }

            try
            {
                TaskId = entity.TaskId is not null
                    ? syncCache.GetTaskLocalId(entity.TaskId.Value)
                    : null;
            }
            catch (LocalEntityMissingDuringSyncException)
            {
                // Same rule as for the project: the task is dropped and the favorite marked
                // inaccessible only during the initial sync.
                if (!syncCache.IsInitialSync)
                    throw;

                TaskId = null;
                IsInaccessible = true;
            }

            // A missing tag list from the server counts as no tags, so Tags becomes empty.
            var tags = entity.TagIds ?? Array.Empty<long>();
            var tagLocalIds = syncCache.GetTagsLocalIds(tags);
            Tags = syncCache.GetTagsFromLocalTagsIds(tagLocalIds);

            LastSyncErrorMessage = null;
            // Example: SyncStatus was SyncNeeded before the call and the merge left
            // IsDeletedSyncStatus at SyncNeeded, so the favorite stays SyncNeeded. In any other
            // case it becomes InSync.
            SyncStatus = wasSyncing && hasAtLeastOneDirtyProperty
                ? SyncStatus.SyncNeeded
                : SyncStatus.InSync;

            // The server's permissions replace the local set completely.
            Permissions = entity.Permissions.ToHashSet();
        }

        /// <summary>
        /// After a push is accepted, only the properties that were pushed (Syncing) become InSync.
        /// An IsDeleted edited during the push stays SyncNeeded.
        /// </summary>
        public void UpdateSucceeded()
        {
            // If the status was updated locally during sync, it should stay as SyncNeeded
            // If it wasn't, it should be changed to InSync
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.Syncing, toStatus: PropertySyncStatus.InSync);
        }

        /// <summary>
        /// A property moves only if it is currently in fromStatus; any other state is left as it
        /// is.
        /// </summary>
        private void changePropertiesSyncStatus(PropertySyncStatus fromStatus, PropertySyncStatus toStatus)
        {
            if (IsDeletedSyncStatus == fromStatus) IsDeletedSyncStatus = toStatus;
        }

        private bool hasAtLeastOneDirtyProperty =>
            IsDeletedSyncStatus == PropertySyncStatus.SyncNeeded;

        // Co-relations
        public Workspace Workspace { get; set; } = null!;

        /// <summary>
        /// These start empty rather than null, so a new favorite can be filled without a null
        /// check.
        /// </summary>
        public List<Tag> Tags { get; set; } = new List<Tag>();
        public HashSet<FavoritePermission> Permissions { get; set; } = new HashSet<FavoritePermission>();
    }
}
