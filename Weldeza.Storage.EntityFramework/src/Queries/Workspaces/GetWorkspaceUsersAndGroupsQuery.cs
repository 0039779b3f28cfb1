/*
 * Loads one workspace with its user accounts and its groups, including each group's members, and
 * returns them as shared models. When asked, it leaves out the app's own user, taken as the first
 * row of the Users table. That user is filtered from the account list and removed from each group
 * before groups with no members left are dropped.
 */
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class GetWorkspaceUsersAndGroupsQuery : DbQuery<WorkspaceUsersAndGroups>
    {
        private readonly long workspaceId;
        private readonly bool excludeSelf;

        public GetWorkspaceUsersAndGroupsQuery(long workspaceId, bool excludeSelf, DbQueryContext context)
            : base(context)
        {
            this.workspaceId = workspaceId;
            this.excludeSelf = excludeSelf;
        }

        protected override WorkspaceUsersAndGroups ExecuteQuery()
        {
            using (var dbContext = CreateDbContext())
            {
                // The first Users row stands for the app user; if that table is empty the id is
                // null.
                var currentUserServerId = excludeSelf ? dbContext.Users.FirstOrDefault()?.ServerId : null;
                var workspace = dbContext.Workspaces
                    .Include(ws => ws.UserAccounts)
                    .Include(ws => ws.UserAccountGroups)
                    .ThenInclude(g => g.Users)
                    .FirstOrDefault(ws => ws.Id == workspaceId);

                // An unknown workspace id gives the shared empty result, not null.
                if (workspace == null)
                {
                    return WorkspaceUsersAndGroups.Empty;
                }

                var workspaceUsers = workspace.UserAccounts
                    .Where(u => !excludeSelf || u.ServerId != currentUserServerId)
                    .ProjectToImmutableList<Entities.UserAccount, Weldeza.Shared.Models.UserAccount>()
                    ?? ImmutableList.Create<Weldeza.Shared.Models.UserAccount>();

                // Removal runs before the Any check, so a group whose only member was the app user
                // ends up empty and is dropped.
                var userGroups = workspace.UserAccountGroups
                    .Select(group => removeSelfFromUserGroupsIfRequired(group, excludeSelf, currentUserServerId))
                    .Where(g => g.Users.Any())
                    .ProjectToImmutableList<Entities.UserAccountGroup, Weldeza.Shared.Models.UserAccountGroup>()
                    ?? ImmutableList.Create<Weldeza.Shared.Models.UserAccountGroup>();

                return new WorkspaceUsersAndGroups(workspaceUsers, userGroups);
            }
        }

        /// <summary>
        /// Changes the loaded group's Users list in place and returns the same instance; nothing
        /// here saves it.
        /// </summary>
        private Entities.UserAccountGroup removeSelfFromUserGroupsIfRequired(
            Entities.UserAccountGroup group, bool excludeSelf, long? appUserServerId)
        {
            // Without a known app user id there is nothing to remove.
            if (!excludeSelf || appUserServerId == null)
                return group;

            group.Users.RemoveAll(u => u.ServerId == appUserServerId);
            return group;
        }
    }
}
