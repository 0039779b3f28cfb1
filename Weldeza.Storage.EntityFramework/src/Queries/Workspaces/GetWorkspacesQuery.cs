/*
 * Lists the stored workspaces with their organizations loaded, optionally only the accessible
 * ones, as an immutable list of shared models.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class GetWorkspacesQuery : DbQuery<ImmutableList<Workspace>>
    {
        private readonly bool onlyAccessible;

        public GetWorkspacesQuery(DbQueryContext context, bool onlyAccessible)
            : base(context)
        {
            this.onlyAccessible = onlyAccessible;
        }

        protected override ImmutableList<Workspace> ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Include loads each workspace's organization together with it.
            return db
                .Workspaces
                .Include(ws => ws.Organization)
                .ConditionalWhere(ws => ws.IsInaccessible == false, onlyAccessible)
                .AsEnumerable()
                .ProjectTo<Entities.Workspace, Workspace>()
                .ToImmutableList();
        }
    }
}
