/*
 * Applies a time-entry context to one stored time entry, found by local id, and returns the
 * updated entry mapped to the shared model. The first query loads the entity and its pomodoro
 * navigation only when the context is a PomodoroContext. The entity is changed and saved, and then
 * a second query loads its workspace, project with client, task and tags for mapping. A null id or
 * a missing entry returns null.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Pomodoro;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class ApplyTimeEntryContextQuery : DbQuery<TimeEntry>
    {
        private readonly long? timeEntryId;
        private readonly ITimeEntryContext timeEntryContext;

        public ApplyTimeEntryContextQuery(
            DbQueryContext context,
            long? timeEntryId,
            ITimeEntryContext timeEntryContext)
            : base(context)
        {
            this.timeEntryId = timeEntryId;
            this.timeEntryContext = timeEntryContext;
        }

        protected override TimeEntry ExecuteQuery()
        {
            // A null id returns before the context is checked, so a null context only throws when
            // an id is given.
            if (!timeEntryId.HasValue) return null;

            Ensure.Argument.IsNotNull(timeEntryContext, nameof(timeEntryContext));

            using var db = CreateDbContext();

            var timeEntriesWithContext = db
                .TimeEntries
                .ConditionalInclude(te => te.PomodoroContext, timeEntryContext is PomodoroContext);

            var timeEntry = timeEntriesWithContext
                .FirstOrDefault(te => te.Id == timeEntryId);

            if (timeEntry == null) return null;
            timeEntry.ApplyTimeEntryContext(timeEntryContext);
            // The change is saved before the related data is queried and mapped.
            db.SaveChanges();

            var timeEntryWithAssociatedData = db
                .TimeEntries
                .Include(te => te.Workspace)
                .Include(te => te.Project.Client)
                .Include(te => te.Task)
                .Include(te => te.Tags)
                .WithLocalId(timeEntry.Id);

            return timeEntryWithAssociatedData.ProjectTo<TimeEntry>();
        }
    }
}
