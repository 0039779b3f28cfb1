/*
 * Reads every undeleted project whose workspace is still accessible and maps them to an immutable
 * list of shared models. Workspace is eagerly loaded with each project, and the list is
 * materialized before the context is disposed.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Queries.Projects
{
    internal class GetProjectsQuery : DbQuery<ImmutableList<Project>>
    {
        public GetProjectsQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override ImmutableList<Project> ExecuteQuery()
        {
            using (var dbContext = CreateDbContext())
            {
                return dbContext
                    .Projects
                    .Include(p => p.Workspace)
                    .Where(p => !p.IsDeleted)
                    .Where(p => !p.Workspace.IsInaccessible)
                    .ProjectToImmutableList<Entities.Project, Project>();
            }
        }
    }
}
