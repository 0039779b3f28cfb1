/*
 * Reads every active, undeleted goal whose workspace is still accessible and maps them to an
 * immutable list of shared models. Workspace, tags, tasks and projects with each project's client
 * are eagerly loaded so the related data is present before the context is disposed.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Queries.Goals
{
    internal sealed class GetGoalsQuery : DbQuery<ImmutableList<Goal>>
    {
        public GetGoalsQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override ImmutableList<Goal> ExecuteQuery()
        {
            using (var dbContext = CreateDbContext())
            {
                return dbContext.Goals
                    .Where(g => g.IsActive && !g.IsDeleted)
                    .Where(g => !g.Workspace.IsInaccessible)
                    .Include(g => g.Workspace)
                    .Include(g => g.Tags)
                    .Include(g => g.Tasks)
                    .Include(g => g.Projects)
                    .ThenInclude(p => p.Client)
                    .ProjectToImmutableList<Entities.Goal, Goal>();
            }
        }
    }
}
