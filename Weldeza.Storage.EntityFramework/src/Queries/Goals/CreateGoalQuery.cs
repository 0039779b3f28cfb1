/*
 * Inserts a new goal built from a creation DTO and returns it mapped to the shared model. It
 * returns null when the name is blank or the stored user has no server id. The target is clamped
 * to a range that depends on recurrence, and linked projects, tasks and tags are looked up by
 * local id. The entity is marked as needing sync before saving, and its workspace is loaded
 * afterwards so the mapped goal carries it.
 */
using System;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

using Goal = Weldeza.Shared.Models.Goal;
using GoalModels = Weldeza.Shared.Models.Goals;

namespace Weldeza.Storage.EntityFramework.Queries.Goals
{
    internal sealed class CreateGoalQuery : DbQuery<Goal?>
    {
        private readonly CreateGoalDto goalDto;
        private readonly CurrentTimeProvider getCurrentTime;

        public CreateGoalQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, CreateGoalDto goalDto)
            : base(context)
        {
            getCurrentTime = currentTimeProvider;
            this.goalDto = goalDto;
        }

        protected override Goal? ExecuteQuery()
        {
            if (string.IsNullOrWhiteSpace(goalDto.Name))
                return null;

            using var dbContext = CreateDbContext();

            // Single throws unless exactly one user row exists; the new goal is owned by that
            // user's server id, so a user not yet known to the server yields null.
            var userServerId = dbContext.Users.Select(u => u.ServerId).Single();
            if (!userServerId.HasValue) return null;

            // A MoreThan goal starts as KeepGoing and any other comparison as OnTrack; StartDate
            // and At each call the clock separately, so they can differ slightly.
            var dbGoal = new Entities.Goal
            {
                Name = goalDto.Name,
                Icon = goalDto.Icon,
                Target = getTargetDuration(),
                Comparison = goalDto.Comparison,
                Recurrence = goalDto.Recurrence,
                IsBillable = goalDto.IsBillable,
                IsActive = true,
                StartDate = getCurrentTime(),
                EndDate = goalDto.EndDate,
                Status = goalDto.Comparison == GoalModels.GoalComparison.MoreThan
                    ? GoalModels.GoalStatus.KeepGoing
                    : GoalModels.GoalStatus.OnTrack,
                WorkspaceId = goalDto.WorkspaceId,
                UserServerId = userServerId.Value,
                At = getCurrentTime(),
                SyncStatus = SyncStatus.SyncNeeded
            };

            // A null id list is treated as empty, so the goal is created with no projects, and
            // likewise below for tasks and tags.
            dbContext.Projects
                     .WhereLocalIdIn(goalDto.ProjectsIds ?? Array.Empty<long>())
                     .AddTo(dbGoal.Projects);

            dbContext.Tasks
                     .WhereLocalIdIn(goalDto.TasksIds ?? Array.Empty<long>())
                     .AddTo(dbGoal.Tasks);

            dbContext.Tags
                     .WhereLocalIdIn(goalDto.TagsIds ?? Array.Empty<long>())
                     .AddTo(dbGoal.Tags);

            dbGoal.NormalizeBackupAndSyncStatusOnCreation();

            dbContext.Goals.Add(dbGoal);

            dbContext.SaveChanges();

            // The new entity was built with only WorkspaceId set, so the Workspace navigation is
            // loaded explicitly before mapping.
            dbContext.Entry(dbGoal).Reference(g => g.Workspace).Load();

            return dbGoal.ProjectTo<Goal>();
        }

        /// <summary>
        /// Clamps the DTO target to between 0.1 h (6 minutes) and 24 h for Daily or DailyWorkdays,
        /// or 168 h for any other recurrence; for example a 200 h target on a non-daily goal
        /// becomes 168 h, and 0.05 h becomes 0.1 h.
        /// </summary>
        private TimeSpan getTargetDuration()
        {
            var minimumAllowed = TimeSpan.FromHours(0.1);
            var maximumAllowed = goalDto.Recurrence is GoalModels.GoalRecurrence.Daily or GoalModels.GoalRecurrence.DailyWorkdays
                ? TimeSpan.FromHours(24)
                : TimeSpan.FromHours(168);

            return goalDto.Target.Clamp(minimumAllowed, maximumAllowed);
        }
    }
}
