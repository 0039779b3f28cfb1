/*
 * Gives stop queries a shared helper that works on a caller-supplied context. It stops every
 * non-deleted entry with a null duration at the given time, saves, and returns the entry with the
 * latest Start, or null if none was running.
 */
using System;
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class StopRunningTimeEntriesQueryBase : DbQuery<TimeEntry>
    {
        public StopRunningTimeEntriesQueryBase(DbQueryContext context)
            : base(context)
        {
        }

        protected Entities.TimeEntry StopPotentiallyRunningTimeEntries(WeldezaDatabase db, DateTimeOffset now)
        {
            var entriesToStop = db.TimeEntries
                .Where(te => te.Duration == null)
                .Where(te => !te.IsDeleted)
                .OrderByDescending(te => te.Start)
                .ToList();

            // All entries are stopped before one SaveChanges call, so they are persisted together.
            entriesToStop.ForEach(te => te.StopTimeEntry(now));
            db.SaveChanges();

            return entriesToStop.FirstOrDefault();
        }
    }
}
