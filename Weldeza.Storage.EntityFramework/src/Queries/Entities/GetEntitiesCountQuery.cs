/*
 * Counts the rows of five stored entity sets (tags, clients, projects, tasks and time entries) and
 * returns all five counts in one EntitiesCount.
 */
using System.Linq;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Storage.EntityFramework.Queries;

internal class GetEntitiesCountQuery : DbQuery<EntitiesCount>
{
    public GetEntitiesCountQuery(DbQueryContext context)
        : base(context)
    {
    }

    protected override EntitiesCount ExecuteQuery()
    {
        // The context is disposed when the method returns, after all five counts have run.
        using var db = CreateDbContext();

        return new EntitiesCount(db.Tags.Count(),
                                 db.Clients.Count(),
                                 db.Projects.Count(),
                                 db.Tasks.Count(),
                                 db.TimeEntries.Count());
    }
}
