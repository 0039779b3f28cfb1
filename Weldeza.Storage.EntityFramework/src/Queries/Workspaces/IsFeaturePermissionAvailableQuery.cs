/*
 * Reports whether a feature is available for a workspace by loading it together with its
 * organization and calling IsFeatureAvailable on it.
 */
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class IsFeaturePermissionAvailableQuery : DbQuery<bool>
    {
        private readonly long workspaceId;
        private readonly Feature feature;

        public IsFeaturePermissionAvailableQuery(
            DbQueryContext context, long workspaceId, Feature feature) : base(context)
        {
            this.workspaceId = workspaceId;
            this.feature = feature;
        }

        protected override bool ExecuteQuery()
        {
            using var dbContext = CreateDbContext();
            // A missing workspace makes the chain null, and the comparison with true turns that
            // into false; SingleOrDefault throws if several workspaces share the id.
            return dbContext
                .Workspaces
                .Include(w => w.Organization)
                .SingleOrDefault(w => w.Id == workspaceId)
                ?.IsFeatureAvailable(feature) == true;
        }
    }
}
