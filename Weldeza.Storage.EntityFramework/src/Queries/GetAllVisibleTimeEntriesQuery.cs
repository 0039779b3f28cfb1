/*
 * Loads every time entry that is not deleted, has no negative duration, and either sits in an
 * accessible workspace or has no server id, then maps them into an immutable list of shared
 * models. Each call opens its own database context. The pomodoro and autotracking relations are
 * loaded only when the constructor flag asks for them.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetAllVisibleTimeEntriesQuery : DbQuery<ImmutableList<TimeEntry>>
    {
        private readonly bool includeContext;

        public GetAllVisibleTimeEntriesQuery(DbQueryContext context, bool includeContext)
            : base(context)
        {
            this.includeContext = includeContext;
        }

        protected override ImmutableList<TimeEntry> ExecuteQuery()
        {
            using var db = CreateDbContext();

            return db.TimeEntries
                .Where(te => !te.IsDeleted)
                .Where(te => !te.Workspace.IsInaccessible || !te.ServerId.HasValue)
                .Where(te => !te.Duration.HasValue || te.Duration >= 0)
                .Include(te => te.Workspace.Organization)
                .Include(te => te.Project.Client)
                .Include(te => te.Tags)
                .Include(te => te.Task)
                .Include(te => te.Invitees)
                .ConditionalInclude(te => te.PomodoroContext, includeContext)
                .ConditionalInclude(te => te.AutotrackingContext, includeContext)
                .ProjectToImmutableList<Entities.TimeEntry, TimeEntry>();
        }
    }
}
