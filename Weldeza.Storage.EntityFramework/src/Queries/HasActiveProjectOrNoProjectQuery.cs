/*
 * Tells whether a time entry's project is active, and returns null when no entry id is given.
 */
using Weldeza.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class HasActiveProjectOrNoProjectQuery : DbQuery<bool?>
    {
        private readonly long? timeEntryId;

        public HasActiveProjectOrNoProjectQuery(long? timeEntryId, DbQueryContext context)
            : base(context)
        {
            this.timeEntryId = timeEntryId;
        }

        protected override bool? ExecuteQuery()
        {
            using var db = CreateDbContext();

            // A missing entry and an entry without a project both give true, so only a found entry
            // with an inactive project yields false.
            return timeEntryId == null
                ? (bool?) null
                : db.TimeEntries.Include(te => te.Project).WithLocalId(timeEntryId.Value)?.Project?.IsActive ??
                  true;
        }
    }
}
