/*
 * Loads favorites that are neither deleted nor inaccessible, drops those in inaccessible
 * workspaces unless they have no server id, loads their workspace organization, project client,
 * tags and task, and maps them to an immutable list.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Favorites;

internal sealed class GetFavoritesQuery : DbQuery<ImmutableList<Favorite>>
{
    public GetFavoritesQuery(DbQueryContext context)
        : base(context)
    {
    }

    protected override ImmutableList<Favorite> ExecuteQuery()
    {
        using var db = CreateDbContext();

        // Rank zero sorts as int.MaxValue, so ranks 2, 0, 1 come out as 1, 2, 0.
        return db.Favorites
                 .Where(f => !f.IsDeleted)
                 .Where(f => !f.IsInaccessible)
                 .Where(f => !f.Workspace.IsInaccessible || f.ServerId == null)
                 .Include(te => te.Workspace.Organization)
                 .Include(te => te.Project.Client)
                 .Include(te => te.Tags)
                 .Include(te => te.Task)
                 .OrderBy(f => f.Rank == 0 ? int.MaxValue : f.Rank)
                 .ProjectToImmutableList<Weldeza.Storage.EntityFramework.Entities.Favorite, Favorite>();
    }
}
