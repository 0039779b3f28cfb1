/*
 * Marks a stored goal's latest completed recurrence as notified and flags the goal for upload. The
 * goal is loaded by local id, the old notification time is backed up, the completed recurrence end
 * date is copied into LastNotifiedAt, and the edit time is stamped before saving.
 */
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Goals
{
    internal sealed class AcknowledgeAchievedGoalQuery : DbQuery
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly long goalId;

        public AcknowledgeAchievedGoalQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime, long goalId)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.goalId = goalId;
        }

        protected override void ExecuteQuery()
        {
            using (var dbContext = CreateDbContext())
            {
                var goalInDb = dbContext.Goals.WithLocalId(goalId);
                if (goalInDb == null) return;

                // The backup holds the last value agreed with the server, so a second
                // acknowledgment before sync must not overwrite it with an unsynced local value.
                if (goalInDb.LastNotifiedAtSyncStatus != PropertySyncStatus.SyncNeeded)
                    goalInDb.LastNotifiedAtBackup = goalInDb.LastNotifiedAt;
                goalInDb.LastNotifiedAt = goalInDb.LastCompletedRecurrenceEndDate;
                goalInDb.LastNotifiedAtSyncStatus = PropertySyncStatus.SyncNeeded;

                goalInDb.At = getCurrentTime();
                goalInDb.SyncStatus = SyncStatus.SyncNeeded;

                dbContext.SaveChanges();
            }
        }
    }
}
