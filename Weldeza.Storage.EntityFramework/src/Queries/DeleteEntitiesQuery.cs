/*
 * Marks time entries, favorites or goals as deleted by local or server id, flagging each one for
 * sync instead of removing rows. ExecuteQuery picks the database entity type that matches T and a
 * backup callback. deleteEntities then loads the matching rows, applies the callback, sets the
 * deletion fields on each row and writes them all in one SaveChanges.
 */
using System;
using System.Reactive;
using System.Linq;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using DatabaseTimeEntry = Entities.TimeEntry;
    using DatabaseFavorite = Entities.Favorite;
    using DatabaseGoal = Entities.Goal;

    internal sealed class DeleteEntitiesQuery<T> : DbQuery<Unit>
    {
        private readonly long[] ids;
        private readonly EntityIdType idType;
        private readonly CurrentTimeProvider getCurrentTime;

        public DeleteEntitiesQuery(
            DbQueryContext context,
            CurrentTimeProvider getCurrentTime,
            long[] ids,
            EntityIdType idType)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.ids = ids;
            this.idType = idType;
        }

        protected override Unit ExecuteQuery()
        {
            using var dbContext = CreateDbContext();

            // Dispatch is on the exact model type: for T = Goal this becomes
            // deleteEntities<DatabaseGoal, Goal>(backupGoal). Any other T throws, and Execute
            // reports that as DatabaseQueryException.
            return typeof(T) switch
            {
                Type _ when typeof(T) == typeof(TimeEntry) =>
                    deleteEntities<DatabaseTimeEntry, T>(backupTimeEntry),

                Type _ when typeof(T) == typeof(Favorite) =>
                    deleteEntities<DatabaseFavorite, T>(backupFavorite),
                
                Type _ when typeof(T) == typeof(Goal) =>
                    deleteEntities<DatabaseGoal, T>(backupGoal),

                _ => throw new InvalidOperationException("Invalid entity type.")
            };
        }

        private void backupTimeEntry(DatabaseTimeEntry timeEntry)
        {
            // The pre-deletion IsDeleted value is saved only while that property is in sync, so a
            // second delete before syncing keeps the first backup.
            if (timeEntry.IsDeletedSyncStatus != PropertySyncStatus.InSync) return;
            timeEntry.IsDeletedBackup = timeEntry.IsDeleted;
            timeEntry.IsDeletedSyncStatus = PropertySyncStatus.SyncNeeded;
        }

        private void backupFavorite(DatabaseFavorite favorite)
        {
            if (favorite.IsDeletedSyncStatus != PropertySyncStatus.InSync) return;
            favorite.IsDeletedBackup = favorite.IsDeleted;
            favorite.IsDeletedSyncStatus = PropertySyncStatus.SyncNeeded;
        }

        private void backupGoal(DatabaseGoal goal)
        {
            if (goal.IsDeletedSyncStatus != PropertySyncStatus.InSync) return;
            goal.IsDeletedSyncStatus = PropertySyncStatus.SyncNeeded;
        }

        private Unit deleteEntities<TDbEntity, TModel>(Action<TDbEntity> backupAction = null)
            where TDbEntity : class, Entities.IServerEntity, Entities.IDeletableEntity, Entities.IDatabaseSyncable, new()
        {
            using var dbContext = CreateDbContext();
            // Read once so every row deleted in this call gets the same At.
            var now = getCurrentTime();

            // The second argument ties each filter to idType: local ids match Id, server ids match
            // ServerId, and rows without a ServerId never match by server id. Ids with no row are
            // skipped.
            dbContext.Set<TDbEntity>()
                .ConditionalWhere(entity => ids.Contains(entity.Id), idType == EntityIdType.Local)
                .ConditionalWhere(entity => entity.ServerId != null && ids.Contains(entity.ServerId.Value), idType == EntityIdType.Server)
                .ToList()
                .ForEach(e =>
                {
                    // Runs before IsDeleted is set, so the backup sees the old value.
                    backupAction?.Invoke(e);
                    e.At = now;
                    e.IsDeleted = true;
                    e.SyncStatus = SyncStatus.SyncNeeded;
                });

            dbContext.SaveChanges();

            return Unit.Default;
        }
    }
}
