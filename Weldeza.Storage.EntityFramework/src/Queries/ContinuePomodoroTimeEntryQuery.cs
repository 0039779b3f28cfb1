/*
 * Starts a new time entry in a focus pomodoro session, either by copying an existing entry or from
 * the fields of the DTO. ExecuteQuery finds the single user, moves the DTO onto the default
 * workspace when its workspace is not stored, and stops any running entries through the base
 * class. createNewTimeEntry then picks the copy or the properties path. The pomodoro context is
 * applied, the entry is saved, and it is reloaded with its related data and pomodoro context. The
 * helpers read the timeEntryDto field, so the workspace replacement has to happen before
 * createNewTimeEntry runs.
 */
using System;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Pomodoro;
using Weldeza.Shared.Analytics;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class ContinuePomodoroTimeEntryQuery : StopRunningTimeEntriesQueryBase
    {
        private readonly CurrentTimeProvider getCurrentTime;
        /// <summary>
        /// Not readonly, because ExecuteQuery may replace it with a copy that carries the default
        /// workspace id.
        /// </summary>
        private ContinuePomodoroTimeEntryDto timeEntryDto;
        private readonly TimeEntryStartOrigin? startOrigin;

        public ContinuePomodoroTimeEntryQuery(
            DbQueryContext context,
            CurrentTimeProvider getCurrentTime,
            ContinuePomodoroTimeEntryDto timeEntryDto,
            TimeEntryStartOrigin? startOrigin
        )
            : base(context)
        {
            this.timeEntryDto = timeEntryDto;
            this.startOrigin = startOrigin;
            this.getCurrentTime = getCurrentTime;
        }

        protected override TimeEntry ExecuteQuery()
        {
            if (timeEntryDto == null) return null;

            // One timestamp serves both for stopping running entries and for the new entry's Start
            // and At, so they match exactly.
            var now = getCurrentTime();
            using (var db = CreateDbContext())
            {
                // Single expects exactly one stored user and throws if there are none or several.
                var user = db.Users.Include(u => u.DefaultWorkspace).Single();

                if (user == null)
                    return null;

                // For example, DTO workspace 7 is not stored and the default workspace is 3, so
                // the DTO becomes 3; only the properties path reads it, and the copy path keeps
                // the source entry's workspace.
                if (!db.Workspaces.Any(u => u.Id == timeEntryDto.WorkspaceId))
                {
                    timeEntryDto = timeEntryDto with { WorkspaceId = user.DefaultWorkspace.Id };
                }

                // Running entries are stopped before the new entry is added, so the new one is not
                // stopped with them.
                StopPotentiallyRunningTimeEntries(db, now);

                // ServerId.Value throws InvalidOperationException when the user has no server id.
                var timeEntry = createNewTimeEntry(db, now, user.ServerId.Value);
                if (timeEntry == null)
                    return null;

                // The context is applied before Add, so the pomodoro data is written by the same
                // SaveChanges.
                timeEntry.ApplyTimeEntryContext(new PomodoroContext(PomodoroSessionType.Focus));
                db.TimeEntries.Add(timeEntry);
                db.SaveChanges();

                var fullTimeEntry = db.TimeEntries
                    .Include(te => te.Workspace)
                    .Include(te => te.Project.Client)
                    .Include(te => te.Task)
                    .Include(te => te.Tags)
                    .Include(te => te.PomodoroContext)
                    .WithLocalId(timeEntry.Id);

                return fullTimeEntry.ProjectTo<TimeEntry>();
            }
        }

        /// <summary>
        /// The DTO id is looked up as a local id; if no entry has it, the entry is built from the
        /// DTO's own fields instead.
        /// </summary>
        private Entities.TimeEntry createNewTimeEntry(WeldezaDatabase db, DateTimeOffset now, long userServerId)
        {
            var timeEntryId = timeEntryDto.Id;

            var timeEntryToContinue = db
                .TimeEntries
                .Include(te => te.Project)
                .WithLocalId(timeEntryId);

            if (timeEntryToContinue == null)
                return createNewTimeEntryBasedOnProperties(now, db, userServerId);

            // Tags are loaded explicitly because the lookup included only Project; the copy then
            // reuses the same tag entities.
            db.Entry(timeEntryToContinue).Collection(te => te.Tags).Load();
            return createNewTimeEntryFromExisting(timeEntryToContinue, now, db, userServerId);
        }

        private Entities.TimeEntry createNewTimeEntryFromExisting(
            Entities.TimeEntry timeEntryToContinue,
            DateTimeOffset now,
            WeldezaDatabase db,
            long userServerId)
        {
            // Start and At take the shared timestamp, and Duration stays null.
            var timeEntry = new Entities.TimeEntry
            {
                At = now,
                Description = timeEntryToContinue.Description,
                Duration = null,
                WorkspaceId = timeEntryToContinue.WorkspaceId,
                UserServerId = userServerId,
                TaskId = timeEntryToContinue.TaskId,
                ProjectId = (timeEntryToContinue.Project?.IsActive ?? false ? timeEntryToContinue.Project?.Id : null),
                IsBillable = timeEntryToContinue.IsBillable,
                Start = now,
                SyncStatus = SyncStatus.SyncNeeded,
                Tags = timeEntryToContinue.Tags,
                StartOrigin = startOrigin
            };

            return timeEntry;
        }

        private Entities.TimeEntry createNewTimeEntryBasedOnProperties(DateTimeOffset now, WeldezaDatabase db, long userServerId)
        {
            // The workspace check throws before any entity is built.
            if (!db.TimeEntryWorkspaceMatchesItsProjectWorkspace(timeEntryDto.WorkspaceId, timeEntryDto.ProjectId))
                throw new TimeEntryProjectWorkspaceMismatchException();

            // The task id is kept only when that task is stored; otherwise it becomes null.
            var taskId = db.Tasks.FirstOrDefault(t => t.Id == timeEntryDto.TaskId)?.Id;

            // The project id is kept only for a stored, active project, so a stale or archived id
            // yields no project.
            var projectId = db.Projects
                .Where(p => p.IsActive)
                .FirstOrDefault(p => p.Id == timeEntryDto.ProjectId)?.Id;

            // Null tag ids count as no tags, and ids with no stored tag are dropped; TagsIds {1,
            // 5} with only tag 1 stored gives one tag.
            var tagsIds = timeEntryDto.TagsIds ?? Enumerable.Empty<long>();
            var tags = db.Tags
                .Where(tag => tagsIds.Contains(tag.Id))
                .ToList();

            var timeEntry = new Entities.TimeEntry
            {
                Description = timeEntryDto.Description,
                WorkspaceId = timeEntryDto.WorkspaceId,
                UserServerId = userServerId,
                TaskId = taskId,
                ProjectId = projectId,
                IsBillable = timeEntryDto.IsBillable,
                Tags = tags,
                SyncStatus = SyncStatus.SyncNeeded,
                Duration = null,
                Start = now,
                At = now,
                StartOrigin = startOrigin
            };

            return timeEntry;
        }
    }
}
