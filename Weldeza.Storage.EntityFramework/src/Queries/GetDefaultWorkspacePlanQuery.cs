/*
 * Works out which plan the stored user's default workspace is on, from that workspace's feature
 * ids.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Entities;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class GetDefaultWorkspacePlanQuery : DbQuery<Plan>
    {
        public GetDefaultWorkspacePlanQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override Plan ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // Loads every user's default-workspace feature list into memory, then Single
                // throws unless exactly one user row exists.
                var workspaceFeatureIds = db.Users
                    .Select(user => user.DefaultWorkspace.Features)
                    .ToList()
                    .Single();

                var isTeamPlan = workspaceFeatureIds.Contains(WorkspaceFeatureId.TeamWorkspaces);

                // A workspace with team workspaces enabled is on the team plan, and any other
                // feature set falls back to free.
                return isTeamPlan ? Plan.Team : Plan.Free;
            }
        }
    }
}
