/*
 * Applies an update DTO to a stored goal and returns the reloaded goal mapped to the shared model,
 * or null when no goal has the DTO's local id. Each of name, icon, target, comparison and end date
 * that differs is overwritten and marked SyncNeeded. Its previous value is copied to the backup
 * only when that property was not already SyncNeeded, so the backup keeps the last value agreed
 * with the server across repeated local edits. ThreeWayMerge.Resolve later uses that backup as the
 * original.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

using GoalModels = Weldeza.Shared.Models.Goals;

namespace Weldeza.Storage.EntityFramework.Queries.Goals
{
    internal sealed class UpdateGoalQuery : DbQuery<Goal?>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly UpdateGoalDto goalDto;

        public UpdateGoalQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime, UpdateGoalDto goalDto)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.goalDto = goalDto;
        }

        protected override Goal? ExecuteQuery()
        {
            Entities.Goal dbGoal;
            using (var dbContext = CreateDbContext())
            {
                dbGoal = dbContext.Goals
                        .Include(te => te.Projects)
                        .Include(te => te.Tasks)
                        .Include(te => te.Tags)
                        .WithLocalId(goalDto.Id);

                if (dbGoal == null) return null;
                update(dbGoal);

                dbContext.SaveChanges();
                // The goal is queried again after saving so that Workspace is included for the
                // mapping; the first load did not include it.
                return dbContext.Goals
                        .Include(te => te.Workspace)
                        .Include(te => te.Projects)
                        .Include(te => te.Tasks)
                        .Include(te => te.Tags)
                        .WithLocalId(goalDto.Id)
                        .ProjectTo<Goal>();
            }
        }

        private void update(Entities.Goal dbGoal)
        {
            if (dbGoal.Name != goalDto.Name)
            {
                if (dbGoal.NameSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbGoal.NameBackup = dbGoal.Name;
                dbGoal.Name = goalDto.Name;
                dbGoal.NameSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbGoal.Icon != goalDto.Icon)
            {
                if (dbGoal.IconSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbGoal.IconBackup = dbGoal.Icon;
                dbGoal.Icon = goalDto.Icon;
                dbGoal.IconSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            // The check compares the unclamped DTO value, but clamping uses the goal's stored
            // recurrence, which this update leaves unchanged. So on a Daily goal stored at 24 h, a
            // DTO target of 30 h still enters this branch and leaves 24 h marked SyncNeeded.
            if (dbGoal.Target != goalDto.Target)
            {
                if (dbGoal.TargetSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbGoal.TargetBackup = dbGoal.Target;
                dbGoal.Target = getTargetDuration(dbGoal.Recurrence);
                dbGoal.TargetSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbGoal.Comparison != goalDto.Comparison)
            {
                if (dbGoal.ComparisonSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbGoal.ComparisonBackup = dbGoal.Comparison;
                dbGoal.Comparison = goalDto.Comparison;
                dbGoal.ComparisonSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbGoal.EndDate != goalDto.EndDate)
            {
                if (dbGoal.EndDateSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbGoal.EndDateBackup = dbGoal.EndDate;
                dbGoal.EndDate = goalDto.EndDate;
                dbGoal.EndDateSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            // The goal-level At and SyncStatus are set on every call, even when no property
            // differed.
            dbGoal.At = getCurrentTime();
            dbGoal.SyncStatus = SyncStatus.SyncNeeded;
        }

        /// <summary>
        /// Uses the same bounds as goal creation, 0.1 h up to 24 h or 168 h, but takes the
        /// recurrence from the stored goal.
        /// </summary>
        private TimeSpan getTargetDuration(GoalModels.GoalRecurrence recurrence)
        {
            var minimumAllowed = TimeSpan.FromHours(0.1);
            // Example: a Daily goal with a 30 h target is stored as 24 h.
            var maximumAllowed = recurrence is GoalModels.GoalRecurrence.Daily or GoalModels.GoalRecurrence.DailyWorkdays
                ? TimeSpan.FromHours(24)
                : TimeSpan.FromHours(168);

            return goalDto.Target.Clamp(minimumAllowed, maximumAllowed);
        }
    }
}
