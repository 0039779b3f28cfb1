/*
 * Starts a new running time entry that copies an earlier one, after first stopping whatever entry
 * is running. ExecuteQuery reads the clock once and uses that moment both for stopping and for the
 * new entry's Start and At. It then picks the source entry and copies its description, workspace,
 * user, task, billable flag, tags and, if still active, its project. The new row is saved and
 * reloaded with its related data to build the returned model, and null is returned when there is
 * nothing to continue.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class ContinueTimeEntryQuery : StopRunningTimeEntriesQueryBase
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly long? timeEntryId;
        private readonly TimeEntryStartOrigin? startOrigin;

        public ContinueTimeEntryQuery(
            DbQueryContext context,
            CurrentTimeProvider getCurrentTime,
            long? timeEntryId,
            TimeEntryStartOrigin? startOrigin)
            : base(context)
        {
            this.timeEntryId = timeEntryId;
            this.startOrigin = startOrigin;
            this.getCurrentTime = getCurrentTime;
        }

        protected override TimeEntry ExecuteQuery()
        {
            var now = this.getCurrentTime();

            using (var db = CreateDbContext())
            {
                // This result is the fallback source when no id was given, so a call without an id
                // continues the entry that was just stopped.
                var stoppedTimeEntry = StopPotentiallyRunningTimeEntries(db, now);

                // Without an id, the stopped entry is used, else the newest non-deleted entry by
                // Start that is not tagged as a pomodoro break; with an id, the stopped entry is
                // ignored and the entry with that local id is used.
                var timeEntryToContinue = !timeEntryId.HasValue
                    ? stoppedTimeEntry
                        ?? db.TimeEntries
                            .Include(te => te.Project)
                            .Where(te => !te.IsDeleted && !te.Tags.Any(tag => tag.Name == PomodoroBreakTimeEntrySettings.TagName))
                            .OrderByDescending(te => te.Start)
                            .FirstOrDefault()
                    : db.TimeEntries
                        .Include(te => te.Project)
                        .WithLocalId(timeEntryId.Value);

                if (timeEntryToContinue == null)
                    return null;

                // A missing or inactive project is dropped, so a source whose project has IsActive
                // false gives a continued entry with no project.
                var projectId = timeEntryToContinue.Project?.IsActive == true ? timeEntryToContinue.Project.Id : (long?)null;

                // Only Project was included above, so the tags are loaded here before being copied
                // to the new entry.
                db.Entry(timeEntryToContinue)
                    .Collection(te => te.Tags).Load();

                // A null Duration with Start set to now makes the new entry the running one.
                var continuedTimeEntry = new Storage.EntityFramework.Entities.TimeEntry
                {
                    At = now,
                    Description = timeEntryToContinue.Description,
                    Duration = null,
                    WorkspaceId = timeEntryToContinue.WorkspaceId,
                    UserServerId = timeEntryToContinue.UserServerId,
                    TaskId = timeEntryToContinue.TaskId,
                    ProjectId = projectId,
                    IsBillable = timeEntryToContinue.IsBillable,
                    Start = now,
                    SyncStatus = SyncStatus.SyncNeeded,
                    Tags = timeEntryToContinue.Tags,
                    StartOrigin = startOrigin
                };

                db.TimeEntries.Add(continuedTimeEntry);
                db.SaveChanges();

                // The new row is re-read by its generated Id with workspace, client, task and tags
                // included, so the mapping has them.
                return ModelMapping.ProjectTo<TimeEntry>(
                    db.TimeEntries
                      .Include(te => te.Workspace)
                      .Include(te => te.Project.Client)
                      .Include(te => te.Task)
                      .Include(te => te.Tags)
                      .WithLocalId(continuedTimeEntry.Id));
            }
        }
    }
}
