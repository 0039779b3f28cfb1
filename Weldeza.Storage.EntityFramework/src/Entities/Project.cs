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
    /// A project. Name, privacy, active, pinned, color and client are edited locally and keep a
    /// backup and a per-property sync status; the rest comes from the server.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Project : IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncUpdatable, ISyncable<INetworkingProject>, IUniqueNameEntity
    {
        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }

        public string Name { get; set; }
        public string NameBackup { get; set; }
        public PropertySyncStatus NameSyncStatus { get; set; }

        public bool IsPrivate { get; set; }
        public bool IsPrivateBackup { get; set; }
        public PropertySyncStatus IsPrivateSyncStatus { get; set; }

        public bool IsActive { get; set; }
        public bool IsActiveBackup { get; set; }
        public PropertySyncStatus IsActiveSyncStatus { get; set; }

        public bool IsPinned { get; set; }
        public bool IsPinnedBackup { get; set; }
        public PropertySyncStatus IsPinnedSyncStatus { get; set; }

        public string Color { get; set; }
        public string ColorBackup { get; set; }
        public PropertySyncStatus ColorSyncStatus { get; set; }

        public long? ClientId { get; set; }
        public long? ClientIdBackup { get; set; }
        public PropertySyncStatus ClientIdSyncStatus { get; set; }
        public Client Client { get; set; }

        public bool? IsBillable { get; set; }

        public long WorkspaceId { get; set; }
        public Workspace Workspace { get; set; }

        public bool IsDeleted { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        public HashSet<ProjectPermission> Permissions { get; set; } = new HashSet<ProjectPermission>();

        // reverse navigation
        public List<Task> Tasks { get; set; } = new List<Task>();
        public List<TimeEntry> TimeEntries { get; set; } = new List<TimeEntry>();

        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Backups are set to the current values and every property is marked InSync, so the first
        /// merge finds no local change.
        /// </summary>
        public void NormalizeBackupAndSyncStatusOnCreation()
        {
            NameBackup = Name;
            IsPrivateBackup = IsPrivate;
            IsActiveBackup = IsActive;
            IsPinnedBackup = IsPinned;
            ColorBackup = Color;
            ClientIdBackup = ClientId;

            changePropertiesSyncStatus(_ => true, PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Only properties with a pending edit move to Syncing. That way PushFailed and
        /// UpdateSucceeded touch exactly the properties that were sent.
        /// </summary>
        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;
            changePropertiesSyncStatus(status => status == PropertySyncStatus.SyncNeeded, PropertySyncStatus.Syncing);
        }

        /// <summary>
        /// Example: Color goes SyncNeeded, then Syncing here, then back to SyncNeeded, so the next
        /// push sends it again. Properties already InSync stay as they are.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
            changePropertiesSyncStatus(status => status == PropertySyncStatus.Syncing, PropertySyncStatus.SyncNeeded);
        }

        /// <summary>
        /// A property still SyncNeeded was not part of this push and keeps its status.
        /// </summary>
        public void UpdateSucceeded()
        {
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            changePropertiesSyncStatus(status => status == PropertySyncStatus.Syncing, PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Merges the server copy with local edits. A client missing locally is dropped during the
        /// initial sync and fails any later one.
        /// </summary>
        public void SaveSyncResult(INetworkingProject entity, SyncTransientEntitiesCache syncCache)
        {
            // This is read before any assignment, because SyncStatus is overwritten at the end.
            var wasEditedDuringSync = SyncStatus == SyncStatus.SyncNeeded;

            ServerId = entity.Id;
            At = entity.At;
            // Server ids are turned into local ids through the sync cache.
            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);
            IsBillable = entity.Billable;
            // Deletion comes only from the server timestamp and is not merged with local state.
            IsDeleted = entity.ServerDeletedAt.HasValue;
            ServerDeletedAt = entity.ServerDeletedAt;
            // The whole set is replaced. A missing list from the server becomes an empty set,
            // never null.
            Permissions = entity.Permissions?.ToHashSet() ?? new HashSet<ProjectPermission>();

            (NameSyncStatus, Name) = ThreeWayMerge.Resolve(NameSyncStatus, Name, NameBackup, entity.Name);
            (IsPrivateSyncStatus, IsPrivate) = ThreeWayMerge.Resolve(IsPrivateSyncStatus, IsPrivate, IsPrivateBackup, entity.IsPrivate);
            (IsActiveSyncStatus, IsActive) = ThreeWayMerge.Resolve(IsActiveSyncStatus, IsActive, IsActiveBackup, entity.Active);
            (IsPinnedSyncStatus, IsPinned) = ThreeWayMerge.Resolve(IsPinnedSyncStatus, IsPinned, IsPinnedBackup, entity.Pinned);
            (ColorSyncStatus, Color) = ThreeWayMerge.Resolve(ColorSyncStatus, Color, ColorBackup, entity.Color);

            long? serverClientId;
            try
            {
                // A server project without a client skips the cache lookup.
                serverClientId = entity.ClientId.HasValue ? syncCache.GetClientLocalId(entity.ClientId.Value) : null;
            }
            catch (LocalEntityMissingDuringSyncException) when (syncCache.IsInitialSync)
            {
                // A missing client is merged as "no client". Outside the initial sync the
                // exception leaves this method after the fields above are already overwritten.
                serverClientId = null;
            }
            (ClientIdSyncStatus, ClientId) = ThreeWayMerge.Resolve(ClientIdSyncStatus, ClientId, ClientIdBackup, serverClientId);

            LastSyncErrorMessage = null;
            // The project stays SyncNeeded only when it was flagged during the sync and some
            // property still needs pushing. Otherwise it ends InSync even when a property is
            // SyncNeeded.
            SyncStatus = wasEditedDuringSync && hasAtLeastOneDirtyProperty
                ? SyncStatus.SyncNeeded
                : SyncStatus.InSync;
        }

        /// <summary>
        /// This list must name the same six statuses as changePropertiesSyncStatus.
        /// </summary>
        private bool hasAtLeastOneDirtyProperty =>
            new[] { NameSyncStatus, IsPrivateSyncStatus, IsActiveSyncStatus, IsPinnedSyncStatus, ColorSyncStatus, ClientIdSyncStatus }
                .Any(status => status == PropertySyncStatus.SyncNeeded);

        /// <summary>
        /// Applies one transition to every locally edited property. A property added to the class
        /// must be added here too.
        /// </summary>
        private void changePropertiesSyncStatus(Func<PropertySyncStatus, bool> shouldChange, PropertySyncStatus toStatus)
        {
            PropertySyncStatus change(PropertySyncStatus status) => shouldChange(status) ? toStatus : status;

            NameSyncStatus = change(NameSyncStatus);
            IsPrivateSyncStatus = change(IsPrivateSyncStatus);
            IsActiveSyncStatus = change(IsActiveSyncStatus);
            IsPinnedSyncStatus = change(IsPinnedSyncStatus);
            ColorSyncStatus = change(ColorSyncStatus);
            ClientIdSyncStatus = change(ClientIdSyncStatus);
        }
    }
}
