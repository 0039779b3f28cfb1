/*
 * Returns the local user's default workspace as the shared model, or null when no user has one
 * set.
 */
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class GetDefaultWorkspaceQuery : DbQuery<Workspace>
    {
        public GetDefaultWorkspaceQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override Workspace ExecuteQuery()
        {
            using var db = CreateDbContext();
            // If several users have a default workspace, SingleOrDefault throws.
            return db.Users.Where(u => u.DefaultWorkspaceId != null)
                .Select(u => u.DefaultWorkspace)
                .SingleOrDefault()
                ?.ProjectTo<Workspace>();
        }
    }
}
