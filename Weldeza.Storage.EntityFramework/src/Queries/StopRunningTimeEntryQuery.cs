/*
 * Stops all running time entries at the current time and returns the most recently started one,
 * reloaded with its relations and mapped to the shared model. It derives from DbQuery directly and
 * repeats the stopping steps of StopRunningTimeEntriesQueryBase inline instead of using its
 * helper.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class StopRunningTimeEntryQuery : DbQuery<TimeEntry>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly bool includeContext;

        public StopRunningTimeEntryQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime, bool includeContext)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.includeContext = includeContext;
        }

        protected override TimeEntry ExecuteQuery()
        {
            // Reading the time once means every entry stopped in this call gets the same stop
            // moment.
            var now = getCurrentTime();

            using (var db = CreateDbContext())
            {
                var potentiallyRunningTimeEntries = db.TimeEntries
                    .Where(te => te.Duration == null)
                    .Where(te => !te.IsDeleted)
                    .OrderByDescending(te => te.Start)
                    .ToList();

                // With no running entries, nothing is saved and null is returned.
                if (potentiallyRunningTimeEntries.None())
                    return null;

                potentiallyRunningTimeEntries.ForEach(te => te.StopTimeEntry(now));

                db.SaveChanges();

                // The list is sorted by descending Start, so First is the latest-started entry;
                // starts at 9:00 and 10:00 give the 10:00 one.
                var runningTimeEntry = potentiallyRunningTimeEntries.First();

                return db.TimeEntries
                    .Include(te => te.Workspace)
                    .Include(te => te.Project.Client)
                    .Include(te => te.Task)
                    .Include(te => te.Tags)
                    .ConditionalInclude(te => te.PomodoroContext, includeContext)
                    .ConditionalInclude(te => te.AutotrackingContext, includeContext)
                    .WithLocalId(runningTimeEntry.Id)
                    .ProjectTo<TimeEntry>();
            }
        }
    }
}
