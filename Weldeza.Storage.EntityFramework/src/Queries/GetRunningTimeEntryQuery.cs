/*
 * Finds the running time entry, meaning one that is not deleted, has a null duration and belongs
 * to an accessible workspace. If several match, it takes the one with the latest Start. Its
 * workspace, project with client and tasks, task and tags are loaded before mapping, and the
 * context relations depend on the flag.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetRunningTimeEntryQuery : DbQuery<TimeEntry>
    {
        private readonly bool includeContext;

        public GetRunningTimeEntryQuery(DbQueryContext context, bool includeContext)
            : base(context)
        {
            this.includeContext = includeContext;
        }

        protected override TimeEntry ExecuteQuery()
        {
            using var db = CreateDbContext();

            var timeEntry = db.TimeEntries
                .Where(te => !te.Workspace.IsInaccessible)
                .Where(te => !te.IsDeleted)
                .Where(te => te.Duration == null)
                .Include(te => te.Workspace)
                .Include(te => te.Project.Client)
                .Include(te => te.Project.Tasks)
                .Include(te => te.Task)
                .Include(te => te.Tags)
                .ConditionalInclude(te => te.PomodoroContext, includeContext)
                .ConditionalInclude(te => te.AutotrackingContext, includeContext)
                .OrderByDescending(te => te.Start)
                .FirstOrDefault();

            // FirstOrDefault gives null when nothing is running, and the null-conditional then
            // returns null instead of mapping.
            return timeEntry?.ProjectTo<TimeEntry>();
        }
    }
}
