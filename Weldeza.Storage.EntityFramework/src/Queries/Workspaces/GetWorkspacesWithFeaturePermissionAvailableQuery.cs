/*
 * Collects, as a set, the IDs of stored workspaces on which a given feature is available.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class GetWorkspacesWithFeaturePermissionAvailableQuery : DbQuery<HashSet<long>>
    {
        private Feature feature;
        
        public GetWorkspacesWithFeaturePermissionAvailableQuery(DbQueryContext context, Feature feature)
            : base(context)
        {
            this.feature = feature;
        }

        protected override HashSet<long> ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Every workspace is loaded with its organization, and after AsEnumerable the feature
            // check runs in memory, because IsFeatureAvailable is an ordinary C# method that the
            // database query does not translate.
            return db
                .Workspaces
                .Include(w => w.Organization)
                .AsEnumerable()
                .Where(w => w.IsFeatureAvailable(feature))
                .Select(w => w.Id)
                .ToHashSet();
        }
    }
}
