using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Goals;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// Represents a goal that can be synced with the remote server.
    /// The goal can either be in-sync with the remote server, or have local modifications that
    /// are intended to be applied to the remote server once the sync process completes.
    /// </summary>
    [Index(nameof(ServerId))]
    internal class Goal : IDeletableEntity, IWorkspaceRelatedEntity, IDatabaseSyncable, ISyncUpdatable, ISyncable<INetworkingGoal>
    {

        // Local properties
        /// <summary>
        /// Local database Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Goal name
        /// </summary>
        public string Name { get; set; }
        // Backup properties
        public string NameBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus NameSyncStatus { get; set; }

        /// <summary>
        /// Goal icon
        /// Shared.Models.Goals.GoalIcon enum
        /// </summary>
        public GoalIcon Icon { get; set; }
        // Backup properties
        public GoalIcon IconBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus IconSyncStatus { get; set; }

        /// <summary>
        /// Goal target in seconds
        /// </summary>
        public TimeSpan Target { get; set; }
        // Backup properties
        public TimeSpan TargetBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus TargetSyncStatus { get; set; }

        /// <summary>
        /// Goal tracked time in seconds
        /// This property is computed by the API
        /// </summary>
        public TimeSpan Tracked { get; set; }

        /// <summary>
        /// Goal comparison option
        /// Shared.Models.Goals.GoalComparison enum
        /// </summary>
        public GoalComparison Comparison { get; set; }
        // Backup properties
        public GoalComparison ComparisonBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus ComparisonSyncStatus { get; set; }

        /// <summary>
        /// Goal recurrence option
        /// Shared.Models.Goals.GoalRecurrence enum
        /// </summary>
        public GoalRecurrence Recurrence { get; set; }
        /// <summary>
        /// Goal status
        /// This property is computed by the API
        /// Shared.Models.Goals.GoalStatus enum
        /// </summary>
        public GoalStatus Status { get; set; }
        /// <summary>
        /// Goal consecutive streak
        /// This property is computed by the API
        /// </summary>
        public int Streak { get; set; }
        /// <summary>
        /// Goal billability switch
        /// True to only track to billable entries
        /// False to only track to non-billable entries
        /// Null to ignore billability and track to all entries
        /// </summary>
        public bool? IsBillable { get; set; }
        /// <summary>
        /// Goal active state
        /// True if the goal is active and visible to the user
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Goal end date
        /// After this date the goal is no longer valid
        /// </summary>
        public DateTimeOffset? EndDate { get; set; }
        // Backup properties
        public DateTimeOffset? EndDateBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus EndDateSyncStatus { get; set; }
        /// <summary>
        /// Goal date of the last notification that was sent by the server
        /// </summary>
        public DateTimeOffset? LastNotifiedAt { get; set; }
        // Backup properties
        public DateTimeOffset? LastNotifiedAtBackup { get; set; }
        // Syncing properties
        public PropertySyncStatus LastNotifiedAtSyncStatus { get; set; }
        /// <summary>
        /// Goal start date for the first recurrence period
        /// </summary>
        public DateTimeOffset StartDate { get; set; }
        /// <summary>
        /// Goal recurrence end date for the previous recurrence period
        /// </summary>
        public DateTimeOffset? LastCompletedRecurrenceEndDate { get; set; }
        /// <summary>
        /// Goal recurrence start date for the current recurrence period
        /// For non-recurring goals null
        /// </summary>
        public DateTimeOffset? CurrentRecurrenceStartDate { get; set; }
        /// <summary>
        /// Goal recurrence end date for the current recurrence period
        /// For non-recurring goals null
        /// For recurring goals not null
        /// </summary>
        public DateTimeOffset? CurrentRecurrenceEndDate { get; set; }

        // Co-relation properties
        /// <summary>
        /// Workspace local id
        /// </summary>
        public long WorkspaceId { get; set; }

        /// <summary>
        /// Project local ids
        /// </summary>
        public List<Project> Projects { get; set; } = new List<Project>();

        /// <summary>
        /// Task local ids
        /// </summary>
        public List<Task> Tasks { get; set; } = new List<Task>();

        /// <summary>
        /// Tag local ids
        /// </summary>
        public List<Tag> Tags { get; set; } = new List<Tag>();

        /// <summary>
        /// User server id
        /// </summary>
        public long UserServerId { get; set; }

        // Unmodifiable properties
        /// <summary>
        /// Goal server id
        /// </summary>
        public long? ServerId { get; set; }
        /// <summary>
        /// Goal API timestamp
        /// </summary>
        public DateTimeOffset At { get; set; }
        /// <summary>
        /// Goal deletion state
        /// </summary>
        public bool IsDeleted { get; set; }
        public bool IsDeletedBackup { get; set; }
        public PropertySyncStatus IsDeletedSyncStatus { get; set; }

        // Co-relations
        public Workspace Workspace { get; set; } = null!;

        // Reverse navigation
        public HashSet<GoalPermission> Permissions { get; set; } = new HashSet<GoalPermission>();

        // Syncing properties
        public SyncStatus SyncStatus { get; set; }
        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Call when the goal is created. The backups then equal the current values and nothing is
        /// Dirty, so the first merge finds no local change.
        /// </summary>
        public void NormalizeBackupAndSyncStatusOnCreation()
        {
            NameBackup = Name;
            IconBackup = Icon;
            TargetBackup = Target;
            ComparisonBackup = Comparison;
            EndDateBackup = EndDate;
            LastNotifiedAtBackup = LastNotifiedAt;

            NameSyncStatus = PropertySyncStatus.InSync;
            IconSyncStatus = PropertySyncStatus.InSync;
            TargetSyncStatus = PropertySyncStatus.InSync;
            ComparisonSyncStatus = PropertySyncStatus.InSync;
            EndDateSyncStatus = PropertySyncStatus.InSync;
            LastNotifiedAtSyncStatus = PropertySyncStatus.InSync;
            IsDeletedSyncStatus = PropertySyncStatus.InSync;
        }

        /// <summary>
        /// Dirty properties become Syncing, so edits made during the push stay Dirty and can be
        /// detected.
        /// </summary>
        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.SyncNeeded, toStatus: PropertySyncStatus.Syncing);
        }

        /// <summary>
        /// Properties that were being pushed return to Dirty and are retried on the next sync.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.Syncing, toStatus: PropertySyncStatus.SyncNeeded);
        }

        public void UpdateSucceeded()
        {
            // If the status was updated locally during sync, it should stay as SyncNeeded
            // If it wasn't, it should be changed to InSync
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            changePropertiesSyncStatus(fromStatus: PropertySyncStatus.Syncing, toStatus: PropertySyncStatus.InSync);
        }

        /// <summary>
        /// Each per-property status moves only if it equals fromStatus; the others are left alone.
        /// </summary>
        private void changePropertiesSyncStatus(PropertySyncStatus fromStatus, PropertySyncStatus toStatus)
        {
            if (NameSyncStatus == fromStatus) NameSyncStatus = toStatus;
            if (IconSyncStatus == fromStatus) IconSyncStatus = toStatus;
            if (TargetSyncStatus == fromStatus) TargetSyncStatus = toStatus;
            if (ComparisonSyncStatus == fromStatus) ComparisonSyncStatus = toStatus;
            if (EndDateSyncStatus == fromStatus) EndDateSyncStatus = toStatus;
            if (LastNotifiedAtSyncStatus == fromStatus) LastNotifiedAtSyncStatus = toStatus;
            if (IsDeletedSyncStatus == fromStatus) IsDeletedSyncStatus = toStatus;
        }

        /// <summary>
        /// Merges the server goal into the local row. Properties with backups go through
        /// ThreeWayMerge; the rest are taken from the server as they are.
        /// </summary>
        public void SaveSyncResult(INetworkingGoal entity, SyncTransientEntitiesCache syncCache)
        {
            // True if the goal was edited again locally after PrepareForSyncing set it to Syncing.
            var wasSyncing = SyncStatus == SyncStatus.SyncNeeded;

            ServerId = entity.Id;

            // At is set from the server's StartDate, not from a separate timestamp.
            At = entity.StartDate;

            (NameSyncStatus, Name) =
                ThreeWayMerge.Resolve(
                    currentSyncStatus: NameSyncStatus,
                    currentLocalValue: Name,
                    backupValue: NameBackup,
                    serverValue: entity.Name);

            (IconSyncStatus, Icon) =
                ThreeWayMerge.ResolveEnum(
                    currentSyncStatus: IconSyncStatus,
                    currentLocalValue: Icon,
                    backupValue: IconBackup,
                    serverValue: entity.Icon);

            (TargetSyncStatus, Target) =
                ThreeWayMerge.Resolve(
                    currentSyncStatus: TargetSyncStatus,
                    currentLocalValue: Target,
                    backupValue: TargetBackup,
                    serverValue: TimeSpan.FromSeconds(entity.TargetSeconds));

            (ComparisonSyncStatus, Comparison) =
                ThreeWayMerge.ResolveEnum(
                    currentSyncStatus: ComparisonSyncStatus,
                    currentLocalValue: Comparison,
                    backupValue: ComparisonBackup,
                    serverValue: entity.Comparison);

            (EndDateSyncStatus, EndDate) =
                ThreeWayMerge.Resolve(
                    currentSyncStatus: EndDateSyncStatus,
                    currentLocalValue: EndDate,
                    backupValue: EndDateBackup,
                    serverValue: entity.EndDate);

            (LastNotifiedAtSyncStatus, LastNotifiedAt) =
                ThreeWayMerge.Resolve(
                    currentSyncStatus: LastNotifiedAtSyncStatus,
                    currentLocalValue: LastNotifiedAt,
                    backupValue: LastNotifiedAtBackup,
                    serverValue: entity.LastNotifiedAt);

            // These fields have no backup or sync status and are always overwritten by the server.
            IsBillable = entity.IsBillable;
            Recurrence = entity.Recurrence;
            // A null tracked time counts as zero seconds. For example, 5400 becomes 1 hour 30
            // minutes.
            Tracked = TimeSpan.FromSeconds(entity.CurrentRecurrenceTrackedSeconds ?? 0);
            Status = entity.Status;
            Streak = entity.Streak;
            IsActive = entity.IsActive;
            StartDate = entity.StartDate;
            LastCompletedRecurrenceEndDate = entity.LastCompletedRecurrenceEndDate;
            CurrentRecurrenceStartDate = entity.CurrentRecurrenceStartDate;
            CurrentRecurrenceEndDate = entity.CurrentRecurrenceEndDate;

            // The workspace must already be in the sync cache for its local id to resolve.
            WorkspaceId = syncCache.GetWorkspaceLocalId(entity.WorkspaceId);

            UserServerId = entity.UserId;

            // The project, task and tag lists are replaced from the server; a null list from the
            // server clears them.
            Projects = syncCache.GetProjectsFromServerIds(entity.ProjectIds ?? Array.Empty<long>());

            Tasks = syncCache.GetTasksFromServerIds(entity.TaskIds ?? Array.Empty<long>());

            Tags = syncCache.GetTagsFromServerIds(entity.TagIds ?? Array.Empty<long>());

            LastSyncErrorMessage = null;
            // Stays SyncNeeded only if the goal was edited during sync and a merged property is
            // still Dirty.
            SyncStatus = wasSyncing && hasAtLeastOneDirtyProperty
                ? SyncStatus.SyncNeeded
                : SyncStatus.InSync;

            Permissions = entity.Permissions.ToHashSet();
        }

        /// <summary>
        /// Checks every property that has a backup and a sync status. A new merged property must be
        /// added here and in changePropertiesSyncStatus.
        /// </summary>
        private bool hasAtLeastOneDirtyProperty =>
            NameSyncStatus is PropertySyncStatus.SyncNeeded ||
            IconSyncStatus is PropertySyncStatus.SyncNeeded ||
            TargetSyncStatus is PropertySyncStatus.SyncNeeded ||
            ComparisonSyncStatus is PropertySyncStatus.SyncNeeded ||
            EndDateSyncStatus is PropertySyncStatus.SyncNeeded ||
            LastNotifiedAtSyncStatus is PropertySyncStatus.SyncNeeded ||
            IsDeletedSyncStatus is PropertySyncStatus.SyncNeeded;
    }
}
