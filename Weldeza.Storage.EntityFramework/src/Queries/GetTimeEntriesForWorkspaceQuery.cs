/*
 * Returns the visible time entries of one workspace, matched by its local id. It uses the same
 * deletion, accessibility and non-negative duration filters as the all-entries query, plus the
 * workspace match. Context relations are never loaded here, and the workspace is loaded without
 * its organization.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class GetTimeEntriesForWorkspaceQuery : DbQuery<ImmutableList<TimeEntry>>
    {
        private readonly long workspaceLocalId;

        public GetTimeEntriesForWorkspaceQuery(long workspaceLocalId, DbQueryContext context)
            : base(context)
        {
            this.workspaceLocalId = workspaceLocalId;
        }

        protected override ImmutableList<TimeEntry> ExecuteQuery()
        {
            using var db = CreateDbContext();

            // A null Duration passes the duration filter, so running entries are included and only
            // negative stored durations are dropped.
            return db.TimeEntries
                .Where(te => !te.IsDeleted)
                .Where(te => !te.Workspace.IsInaccessible || !te.ServerId.HasValue)
                .Where(te => !te.Duration.HasValue || te.Duration >= 0)
                .Where(te => te.WorkspaceId == workspaceLocalId)
                .Include(te => te.Workspace)
                .Include(te => te.Project.Client)
                .Include(te => te.Tags)
                .Include(te => te.Task)
                .ProjectToImmutableList<Entities.TimeEntry, TimeEntry>();
        }
    }
}
