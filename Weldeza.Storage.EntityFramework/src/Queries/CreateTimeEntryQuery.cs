/*
 * Creates a time entry from a DTO that refers to its workspace, project and tags by id.
 * ExecuteQuery first checks that the project belongs to the workspace, stops any running entry
 * only when the new one has no duration, then maps the DTO and sets user, timestamps, sync state,
 * tags and sharing. The entry is saved and reloaded with its related data, including the pomodoro
 * context, to build the returned model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Entities = Weldeza.Storage.EntityFramework.Entities;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class CreateTimeEntryQuery : StopRunningTimeEntriesQueryBase
    {
        private readonly CreateTimeEntryDto timeEntry;
        private readonly TimeEntryStartOrigin? startOrigin;
        private readonly CurrentTimeProvider getCurrentTime;

        public CreateTimeEntryQuery(
            DbQueryContext context,
            CreateTimeEntryDto timeEntry,
            TimeEntryStartOrigin? startOrigin,
            CurrentTimeProvider getCurrentTime)
            : base(context)
        {
            this.timeEntry = timeEntry;
            this.startOrigin = startOrigin;
            this.getCurrentTime = getCurrentTime;
        }

        protected override TimeEntry ExecuteQuery()
        {
            var now = this.getCurrentTime();

            using (var db = CreateDbContext())
            {
                // The mismatch throws before anything is stopped or added.
                if (!db.TimeEntryWorkspaceMatchesItsProjectWorkspace(timeEntry.WorkspaceId, timeEntry.ProjectId))
                    throw new TimeEntryProjectWorkspaceMismatchException();

                // An entry with a duration is already finished, so it is added without stopping
                // the running one.
                if (!timeEntry.Duration.HasValue)
                    StopPotentiallyRunningTimeEntries(db, now);

                var userId = db.Users.Select(u => u.ServerId).Single();
                // A user without a server id gives null, after any running entry may already have
                // been stopped.
                if (!userId.HasValue)
                    return null;

                var dbTimeEntry = ModelMapping.ProjectTo<Entities.TimeEntry>(timeEntry);
                dbTimeEntry.StartOrigin = startOrigin;
                dbTimeEntry.At = now;
                dbTimeEntry.UserServerId = userId.Value;
                dbTimeEntry.SyncStatus = SyncStatus.SyncNeeded;
                dbTimeEntry.Duration = ensureNonNegativeDuration(dbTimeEntry.Duration);

                var tagsIds = timeEntry.TagsIds ?? Enumerable.Empty<long>();
                // Ids with no matching tag are ignored, and tags are matched by id alone, not by
                // workspace.
                var tags = db.Tags.Where(tag => tagsIds.Contains(tag.Id));
                dbTimeEntry.Tags.AddRange(tags);
                // ToHashSet drops duplicate user ids.
                dbTimeEntry.SharedWithServerUserIds = timeEntry.SharedWithUsersServerIds.ToHashSet();

                dbTimeEntry.NormalizeBackupAndSyncStatusOnCreation();

                // The context is optional and is applied only when supplied.
                if (timeEntry.TimeEntryContext != null)
                    dbTimeEntry.ApplyTimeEntryContext(timeEntry.TimeEntryContext);

                db.TimeEntries.Add(dbTimeEntry);
                db.SaveChanges();

                // The saved row is re-read by its generated Id with its related data, so the
                // mapping has them.
                return ModelMapping.ProjectTo<TimeEntry>(
                    db.TimeEntries
                      .Include(te => te.Workspace)
                      .Include(te => te.Project.Client)
                      .Include(te => te.Task)
                      .Include(te => te.Tags)
                      .Include(te => te.PomodoroContext)
                      .WithLocalId(dbTimeEntry.Id));
            }
        }

        /// <summary>
        /// A negative duration becomes zero, so -30 gives 0, while null stays null, as for an entry
        /// without a duration.
        /// </summary>
        private static long? ensureNonNegativeDuration(long? duration)
            => duration.HasValue ? Math.Max(duration.Value, 0L) : (long?)null;
    }
}
