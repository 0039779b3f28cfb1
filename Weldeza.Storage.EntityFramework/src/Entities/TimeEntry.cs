using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Storage.Exceptions;
using AutotrackingContext = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.AutotrackingContext;
using PomodoroContext = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.PomodoroContext;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// A time entry. Every field the user can edit keeps a backup (the value last agreed with the
    /// server) and a per-property sync status, so a pulled server copy can be merged with local
    /// edits.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class TimeEntry : IDeletableEntity, IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncUpdatable, ISyncable<INetworkingTimeEntry>
    {
        public long Id { get; set; }
        public long? ServerId { get; set; }
        public DateTimeOffset At { get; set; }

        /// <summary>
        /// Starts empty, and a null server description is merged as "", so Description is not null
        /// after a merge.
        /// </summary>
        public string Description { get; set; } = "";
        public string DescriptionBackup { get; set; }
        public PropertySyncStatus DescriptionSyncStatus { get; set; }

        public DateTimeOffset Start { get; set; }
        public DateTimeOffset StartBackup { get; set; }
        public PropertySyncStatus StartSyncStatus { get; set; }

        public long? Duration { get; set; }
        public long? DurationBackup { get; set; }
        public PropertySyncStatus DurationSyncStatus { get; set; }

        public bool IsBillable { get; set; }
        public bool IsBillableBackup { get; set; }
        public PropertySyncStatus IsBillableSyncStatus { get; set; }

        public long WorkspaceId { get; set; }
        public long WorkspaceIdBackup { get; set; }
        public PropertySyncStatus WorkspaceIdSyncStatus { get; set; }
        public Workspace Workspace { get; set; }

        public long? ProjectId { get; set; }
        public long? ProjectIdBackup { get; set; }
        public PropertySyncStatus ProjectIdSyncStatus { get; set; }
        public Project Project { get; set; }

        public long? TaskId { get; set; }
        public long? TaskIdBackup { get; set; }
        public PropertySyncStatus TaskIdSyncStatus { get; set; }
        public Task Task { get; set; }

        public List<Tag> Tags { get; set; } = new List<Tag>();
        /// <summary>
        /// Holds local tag ids, the same ids tagsIds produces from Tags.
        /// </summary>
        public HashSet<long> TagsIdsBackup { get; set; } = new HashSet<long>();
        public PropertySyncStatus TagsIdsSyncStatus { get; set; }

        [Required]
        public HashSet<long> SharedWithServerUserIds { get; set; } = new HashSet<long>();
        [Required]
        public HashSet<long> SharedWithServerUserIdsBackup { get; set; } = new HashSet<long>();
        public PropertySyncStatus SharedWithServerUserIdsSyncStatus { get; set; }
        /// <summary>
        /// The invitees known locally; ReferencesUnknownUsers tells that some shared-with user is
        /// not among them.
        /// </summary>
        public List<UserAccount> Invitees { get; set; } = new List<UserAccount>();
        public bool ReferencesUnknownUsers { get; set; }

        public long UserServerId { get; set; }

        public bool IsDeleted { get; set; }
        public bool IsDeletedBackup { get; set; }
        public PropertySyncStatus IsDeletedSyncStatus { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }

        /// <summary>
        /// Set when the server copy refers to a project or task that is not stored locally.
        /// </summary>
        public bool IsInaccessible { get; set; }

        public TimeEntryStartOrigin? StartOrigin { get; set; }

        public PomodoroContext PomodoroContext { get; set; }
        public AutotrackingContext AutotrackingContext { get; set; }

        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Backups equal the current values and nothing is pending, so the first merge finds no
        /// local change.
        /// </summary>
        public void NormalizeBackupAndSyncStatusOnCreation()
        {
            DescriptionBackup = Description;
            StartBackup = Start;
            DurationBackup = Duration;
            IsBillableBackup = IsBillable;
            WorkspaceIdBackup = WorkspaceId;
            ProjectIdBackup = ProjectId;
            TaskIdBackup = TaskId;
            TagsIdsBackup = tagsIds;
            // The set is copied so that later changes to SharedWithServerUserIds do not alter the
            // backup.
            SharedWithServerUserIdsBackup = SharedWithServerUserIds.ToHashSet();
            IsDeletedBackup = IsDeleted;

            changePropertiesSyncStatus(_ => true, PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Call before a local edit. A property without a pending edit (or whose edit is being
        /// pushed) keeps its current value as backup and becomes SyncNeeded; a property with an
        /// edit not yet pushed keeps the older backup.
        /// </summary>
        public TimeEntry Backup()
        {
            // A Syncing property may be edited again. Its backup becomes the value being pushed,
            // and it turns SyncNeeded, so UpdateSucceeded leaves it pending and it is pushed
            // again.
            static bool canBackup(PropertySyncStatus status)
                => status is PropertySyncStatus.InSync or PropertySyncStatus.Syncing;

            if (canBackup(DescriptionSyncStatus)) DescriptionBackup = Description;
            if (canBackup(StartSyncStatus)) StartBackup = Start;
            if (canBackup(DurationSyncStatus)) DurationBackup = Duration;
            if (canBackup(IsBillableSyncStatus)) IsBillableBackup = IsBillable;
            if (canBackup(WorkspaceIdSyncStatus)) WorkspaceIdBackup = WorkspaceId;
            if (canBackup(ProjectIdSyncStatus)) ProjectIdBackup = ProjectId;
            if (canBackup(TaskIdSyncStatus)) TaskIdBackup = TaskId;
            if (canBackup(TagsIdsSyncStatus)) TagsIdsBackup = tagsIds;
            if (canBackup(SharedWithServerUserIdsSyncStatus)) SharedWithServerUserIdsBackup = SharedWithServerUserIds.ToHashSet();
            if (canBackup(IsDeletedSyncStatus)) IsDeletedBackup = IsDeleted;

            // The same predicate as the backups above. Properties already SyncNeeded keep both
            // their status and their older backup.
            changePropertiesSyncStatus(canBackup, PropertySyncStatus.SyncNeeded);
            // Returns the entry itself so the edit can be chained.
            return this;
        }

        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;
            // Only properties with a pending edit move to Syncing, so PushFailed and
            // UpdateSucceeded act on exactly the pushed set.
            changePropertiesSyncStatus(status => status == PropertySyncStatus.SyncNeeded, PropertySyncStatus.Syncing);
        }

        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
            // Example: Start goes SyncNeeded, then Syncing, then back to SyncNeeded, so it is
            // retried on the next push.
            changePropertiesSyncStatus(status => status == PropertySyncStatus.Syncing, PropertySyncStatus.SyncNeeded);
        }

        /// <summary>
        /// Stays SyncNeeded when the entry was edited again while the push was under way.
        /// </summary>
        public void UpdateSucceeded()
        {
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            // A property edited during the push was set to SyncNeeded by Backup and is not touched
            // here.
            changePropertiesSyncStatus(status => status == PropertySyncStatus.Syncing, PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Merges the server copy property by property; server ids are turned into local ids
        /// through the sync cache. A project or task missing locally is dropped (and the entry
        /// flagged inaccessible) only during the initial sync.
        /// </summary>
        public void SaveSyncResult(INetworkingTimeEntry entity, SyncTransientEntitiesCache syncCache)
        {
            // These fields belong to the server and are taken as they are, without merging.
            ServerId = entity.Id;
            At = entity.At;
            UserServerId = entity.UserId;
            ServerDeletedAt = entity.ServerDeletedAt;

            (DescriptionSyncStatus, Description) = ThreeWayMerge.Resolve(
                DescriptionSyncStatus, Description, DescriptionBackup, entity.Description ?? "");
            (StartSyncStatus, Start) = ThreeWayMerge.Resolve(StartSyncStatus, Start, StartBackup, entity.Start);
            (DurationSyncStatus, Duration) = ThreeWayMerge.Resolve(DurationSyncStatus, Duration, DurationBackup, entity.Duration);
            (IsBillableSyncStatus, IsBillable) = ThreeWayMerge.Resolve(IsBillableSyncStatus, IsBillable, IsBillableBackup, entity.Billable);
            (WorkspaceIdSyncStatus, WorkspaceId) = ThreeWayMerge.Resolve(
                WorkspaceIdSyncStatus, WorkspaceId, WorkspaceIdBackup, syncCache.GetWorkspaceLocalId(entity.WorkspaceId));
            (IsDeletedSyncStatus, IsDeleted) = ThreeWayMerge.Resolve(
                IsDeletedSyncStatus, IsDeleted, IsDeletedBackup, entity.ServerDeletedAt.HasValue);

            // This must be reset before the two lookups below, because either of them may set it
            // to true. Moving it after them would hide a missing project or task.
            IsInaccessible = false;
            (ProjectIdSyncStatus, ProjectId) = ThreeWayMerge.Resolve(
                ProjectIdSyncStatus, ProjectId, ProjectIdBackup, localIdOrNull(entity.ProjectId, syncCache.GetProjectLocalId, syncCache));
            (TaskIdSyncStatus, TaskId) = ThreeWayMerge.Resolve(
                TaskIdSyncStatus, TaskId, TaskIdBackup, localIdOrNull(entity.TaskId, syncCache.GetTaskLocalId, syncCache));

            // A null tag list is treated as no tags. Server tag ids become local ids, so both
            // sides of the merge compare local ids.
            var serverTagsIds = syncCache.GetTagsLocalIds(entity.TagIds ?? Array.Empty<long>()).ToHashSet();
            (TagsIdsSyncStatus, var tagsIdsMerged) = ThreeWayMerge.Resolve(TagsIdsSyncStatus, tagsIds, TagsIdsBackup, serverTagsIds);
            // Tags is rebuilt from the merged ids, because tagsIds is derived from Tags rather
            // than stored.
            Tags = syncCache.GetTagsFromLocalTagsIds(tagsIdsMerged);

            // SharedWithUserIds wins over the ids in SharedWith, and with neither the set is
            // empty. Invitees are looked up in the merged WorkspaceId, so this must come after the
            // workspace merge.
            var serverSharedWith = (entity.SharedWithUserIds ?? entity.SharedWith?.Select(invitee => invitee.UserServerId)
                ?? Array.Empty<long>()).ToHashSet();
            (SharedWithServerUserIdsSyncStatus, SharedWithServerUserIds) = ThreeWayMerge.Resolve(
                SharedWithServerUserIdsSyncStatus, SharedWithServerUserIds, SharedWithServerUserIdsBackup, serverSharedWith);
            (ReferencesUnknownUsers, Invitees) = syncCache.GetWorkspaceUsers(WorkspaceId, SharedWithServerUserIds);

            // A successful merge clears the previous push error.
            LastSyncErrorMessage = null;
            // A property still differing from the server copy is pushed again.
            SyncStatus = hasAtLeastOneDirtyProperty
                ? SyncStatus.SyncNeeded
                : SyncStatus.InSync;
        }

        /// <summary>
        /// A null server id gives null without a lookup. Outside the initial sync, a missing local
        /// entity propagates out of SaveSyncResult after earlier fields are already overwritten.
        /// </summary>
        private long? localIdOrNull(long? serverId, Func<long, long> getLocalId, SyncTransientEntitiesCache syncCache)
        {
            try
            {
                return serverId.HasValue ? getLocalId(serverId.Value) : null;
            }
            catch (LocalEntityMissingDuringSyncException) when (syncCache.IsInitialSync)
            {
                IsInaccessible = true;
                return null;
            }
        }

        /// <summary>
        /// Builds a new set on every read. A null Tags gives an empty set.
        /// </summary>
        private HashSet<long> tagsIds => Tags?.Select(tag => tag.Id).ToHashSet() ?? new HashSet<long>();

        /// <summary>
        /// This must list the same ten statuses as changePropertiesSyncStatus, or a pending edit
        /// would be missed when the entry status is computed.
        /// </summary>
        private IEnumerable<PropertySyncStatus> propertiesSyncStatus => new[]
        {
            DescriptionSyncStatus, StartSyncStatus, DurationSyncStatus, IsBillableSyncStatus, WorkspaceIdSyncStatus,
            ProjectIdSyncStatus, TaskIdSyncStatus, TagsIdsSyncStatus, SharedWithServerUserIdsSyncStatus, IsDeletedSyncStatus
        };

        private bool hasAtLeastOneDirtyProperty
            => propertiesSyncStatus.Any(status => status == PropertySyncStatus.SyncNeeded);

        /// <summary>
        /// Applies one transition to every merged property. A new editable property needs a line
        /// here, in propertiesSyncStatus and in Backup.
        /// </summary>
        private void changePropertiesSyncStatus(Func<PropertySyncStatus, bool> shouldChange, PropertySyncStatus toStatus)
        {
            PropertySyncStatus change(PropertySyncStatus status) => shouldChange(status) ? toStatus : status;

            DescriptionSyncStatus = change(DescriptionSyncStatus);
            StartSyncStatus = change(StartSyncStatus);
            DurationSyncStatus = change(DurationSyncStatus);
            IsBillableSyncStatus = change(IsBillableSyncStatus);
            WorkspaceIdSyncStatus = change(WorkspaceIdSyncStatus);
            ProjectIdSyncStatus = change(ProjectIdSyncStatus);
            TaskIdSyncStatus = change(TaskIdSyncStatus);
            TagsIdsSyncStatus = change(TagsIdsSyncStatus);
            SharedWithServerUserIdsSyncStatus = change(SharedWithServerUserIdsSyncStatus);
            IsDeletedSyncStatus = change(IsDeletedSyncStatus);
        }
    }
}
