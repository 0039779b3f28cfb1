/*
 * Local user profile row that syncs with the server at two levels. A row-wide SyncStatus covers
 * the whole row, while DefaultWorkspaceId and BeginningOfWeek each also have their own status and
 * a backup value used as the base of a three-way merge. Backup flags those two properties
 * SyncNeeded. PrepareForSyncing moves them to Syncing, and then UpdateSucceeded moves them to
 * InSync or PushFailed moves them back to SyncNeeded. SaveSyncResult replaces everything with the
 * server's values, while ThreeWayMerge lets the shared resolver decide the two tracked properties.
 */
using System;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Queries.Sync;

namespace Weldeza.Storage.EntityFramework.Entities
{
    internal class User : IServerEntity, ISyncUpdatable, ISyncable<INetworkingUser>, ISyncThreeWayMergeable<INetworkingUser>
    {
        public string FullName { get; set; } = null;

        public long Id { get; set; }

        public long? ServerId { get; set; }

        public DateTimeOffset At { get; set; }

        public Email Email { get; set; }

        public string ApiToken { get; set; } = null;

        public long? DefaultWorkspaceId { get; set; }

        public Workspace DefaultWorkspace { get; set; }

        public DayOfWeek BeginningOfWeek { get; set; }

        public string ImageUrl { get; set; }

        public string Timezone { get; set; }

        public SyncStatus SyncStatus { get; set; }

        public string LastSyncErrorMessage { get; set; }

        /// <summary>
        /// Base value for merging DefaultWorkspaceId. SaveSyncResult sets it to the server value,
        /// and Backup sets it to the current value.
        /// </summary>
        public long? DefaultWorkspaceIdBackup { get; set; }

        public PropertySyncStatus DefaultWorkspaceIdSyncStatus { get; set; }

        /// <summary>
        /// Base value for merging BeginningOfWeek, kept the same way as DefaultWorkspaceIdBackup.
        /// </summary>
        public DayOfWeek BeginningOfWeekBackup { get; set; }

        public PropertySyncStatus BeginningOfWeekSyncStatus { get; set; }

        public DateTimeOffset? AuthorizationUpdatedAt { get; set; }

        /// <summary>
        /// Only properties flagged SyncNeeded move to Syncing. Properties already InSync stay out
        /// of this push.
        /// </summary>
        public void PrepareForSyncing()
        {
            SyncStatus = SyncStatus.Syncing;
            changePropertiesSyncStatus(PropertySyncStatus.SyncNeeded, PropertySyncStatus.Syncing);
        }

        /// <summary>
        /// Properties that were being pushed return to SyncNeeded so the next PrepareForSyncing
        /// picks them up again. Their backups are left unchanged.
        /// </summary>
        public void PushFailed(string errorMessage)
        {
            LastSyncErrorMessage = errorMessage;
            SyncStatus = SyncStatus.SyncFailed;
            changePropertiesSyncStatus(PropertySyncStatus.Syncing, PropertySyncStatus.SyncNeeded);
        }

        /// <summary>
        /// Takes the server's state wholesale. Both tracked properties and their backups get the
        /// server value and every status becomes InSync, overwriting any pending local value of
        /// those properties.
        /// </summary>
        public void SaveSyncResult(INetworkingUser entity, SyncTransientEntitiesCache syncCache)
        {
            At = entity.At;
            FullName = entity.Fullname;
            Email = entity.Email;
            ApiToken = entity.ApiToken;

            // A missing server default gives null. A present one is mapped to a local id through
            // the cache's Try lookup rather than the throwing Get lookup.
            var workspaceLocalId = entity.DefaultWorkspaceId.HasValue
                ? syncCache.TryGetWorkspaceLocalId(entity.DefaultWorkspaceId.Value)
                : null;
            DefaultWorkspaceIdBackup = DefaultWorkspaceId = workspaceLocalId;

            BeginningOfWeek = BeginningOfWeekBackup = entity.BeginningOfWeek;
            ImageUrl = entity.ImageUrl;
            Timezone = entity.Timezone;

            AuthorizationUpdatedAt = entity.AuthorizationUpdatedAt;

            LastSyncErrorMessage = null;
            SyncStatus = SyncStatus.InSync;

            DefaultWorkspaceIdSyncStatus = PropertySyncStatus.InSync;
            BeginningOfWeekSyncStatus = PropertySyncStatus.InSync;
        }

        /// <summary>
        /// A row whose status is SyncNeeded keeps that flag, so it is pushed again; any other
        /// status becomes InSync. Only properties still Syncing become InSync, so one that Backup
        /// moved back to SyncNeeded during the push stays pending.
        /// </summary>
        public void UpdateSucceeded()
        {
            if (SyncStatus != SyncStatus.SyncNeeded)
                SyncStatus = SyncStatus.InSync;

            changePropertiesSyncStatus(PropertySyncStatus.Syncing, PropertySyncStatus.InSync);
        }

        public void ThreeWayMerge(INetworkingUser user, SyncTransientEntitiesCache cache)
        {
            ApiToken = user.ApiToken;
            At = user.At.TruncateToMilliSeconds();
            Email = user.Email;
            FullName = user.Fullname;
            ImageUrl = user.ImageUrl;
            Timezone = user.Timezone;
            AuthorizationUpdatedAt = user.AuthorizationUpdatedAt;

            // Read before the merge, because the final row status depends on whether a local
            // change was pending beforehand.
            var neededSync = SyncStatus == SyncStatus.SyncNeeded;

            // Same mapping as in SaveSyncResult, so the resolver compares local ids, not server
            // ids.
            var defaultWorkspaceLocalId = user.DefaultWorkspaceId.HasValue
                ? cache.TryGetWorkspaceLocalId(user.DefaultWorkspaceId.Value)
                : null;

            (DefaultWorkspaceIdSyncStatus, DefaultWorkspaceId) = Queries.Sync.ThreeWayMerge.Resolve(
                DefaultWorkspaceIdSyncStatus,
                DefaultWorkspaceId,
                DefaultWorkspaceIdBackup,
                defaultWorkspaceLocalId);

            (BeginningOfWeekSyncStatus, BeginningOfWeek) = Queries.Sync.ThreeWayMerge.ResolveEnum(
                BeginningOfWeekSyncStatus,
                BeginningOfWeek,
                BeginningOfWeekBackup,
                user.BeginningOfWeek);

            // At the end, the row stays SyncNeeded only if it was SyncNeeded before and the
            // resolver left a tracked property SyncNeeded; every other combination ends InSync.
            // For example, if the row was SyncNeeded and the resolver returns SyncNeeded for
            // BeginningOfWeek, the row stays SyncNeeded, but if the row was InSync it becomes
            // InSync whatever the resolver returns.
            LastSyncErrorMessage = null;

            var stillPending = DefaultWorkspaceIdSyncStatus == PropertySyncStatus.SyncNeeded
                || BeginningOfWeekSyncStatus == PropertySyncStatus.SyncNeeded;
            SyncStatus = neededSync && stillPending ? SyncStatus.SyncNeeded : SyncStatus.InSync;
        }

        /// <summary>
        /// An InSync or Syncing property gets its current value saved as the backup and is flagged
        /// SyncNeeded. A property already SyncNeeded keeps its older backup, so repeated calls
        /// before a push keep the first base value. Returns the same instance so calls can be
        /// chained.
        /// </summary>
        public User Backup()
        {
            if (DefaultWorkspaceIdSyncStatus is PropertySyncStatus.InSync or PropertySyncStatus.Syncing)
            {
                DefaultWorkspaceIdSyncStatus = PropertySyncStatus.SyncNeeded;
                DefaultWorkspaceIdBackup = DefaultWorkspaceId;
            }

            if (BeginningOfWeekSyncStatus is PropertySyncStatus.InSync or PropertySyncStatus.Syncing)
            {
                BeginningOfWeekSyncStatus = PropertySyncStatus.SyncNeeded;
                BeginningOfWeekBackup = BeginningOfWeek;
            }

            return this;
        }

        /// <summary>
        /// Moves each tracked property whose status equals the from value to the to value, and
        /// leaves properties in any other status alone.
        /// </summary>
        private void changePropertiesSyncStatus(PropertySyncStatus from, PropertySyncStatus to)
        {
            if (DefaultWorkspaceIdSyncStatus == from)
                DefaultWorkspaceIdSyncStatus = to;

            if (BeginningOfWeekSyncStatus == from)
                BeginningOfWeekSyncStatus = to;
        }
    }
}
