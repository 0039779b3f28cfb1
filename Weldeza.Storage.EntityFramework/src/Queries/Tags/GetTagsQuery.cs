/*
 * Reads every tag that is not deleted and whose workspace is not marked inaccessible, and returns
 * them as an immutable list of shared Tag models.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Tags
{
    internal class GetTagsQuery : DbQuery<ImmutableList<Tag>>
    {
        public GetTagsQuery(DbQueryContext context) : base(context)
        {

        }

        protected override ImmutableList<Tag> ExecuteQuery()
        {
            using var db = CreateDbContext();
            return db.Tags
                     .Include(t => t.Workspace)
                     .Where(t => !t.IsDeleted)
                     .Where(t => !t.Workspace.IsInaccessible)
                     .ProjectToImmutableList<Entities.Tag, Tag>();
        }
    }
}
