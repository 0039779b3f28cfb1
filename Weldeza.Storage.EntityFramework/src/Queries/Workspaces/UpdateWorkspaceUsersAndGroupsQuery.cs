/*
 * Brings one workspace's stored users and user groups in line with lists fetched from the server.
 * processUsers and processUserGroups reconcile each list through CompareWith, keyed by server id,
 * with create, update and delete callbacks. A removal only drops the link to this workspace and
 * sets a cleanup flag. After the fetch time is saved, a second context deletes users and groups
 * left with no workspace. Users must be processed before groups, because group members are
 * resolved from the users the context already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;
using Workspace = Weldeza.Storage.EntityFramework.Entities.Workspace;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class UpdateWorkspaceUsersAndGroupsQuery : DbQuery
    {
        /// <summary>
        /// The delete callbacks use this id so that they remove only this workspace's link.
        /// </summary>
        private long workspaceId;
        private DateTimeOffset currentTime;
        private IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers;
        private IEnumerable<INetworkingUserGroup> networkingWorkspaceUserGroups;

        /// <summary>
        /// Set by the delete callbacks so that the cleanup pass runs only the deletions it needs;
        /// with neither flag set, cleanup still saves but deletes nothing.
        /// </summary>
        private bool usersCleanupNeeded = false;
        private bool userGroupsCleanupNeeded = false;

        public UpdateWorkspaceUsersAndGroupsQuery(
            long workspaceId,
            DateTimeOffset currentTime,
            IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers,
            IEnumerable<INetworkingUserGroup> networkingWorkspaceUserGroups,
            DbQueryContext context)
            : base(context)
        {
            this.workspaceId = workspaceId;
            this.currentTime = currentTime;
            this.networkingWorkspaceUsers = networkingWorkspaceUsers;
            this.networkingWorkspaceUserGroups = networkingWorkspaceUserGroups;
        }

        protected override void ExecuteQuery()
        {
            // The field is replaced with the filtered sequence, so later steps never see a user
            // with an empty name or a repeated id.
            networkingWorkspaceUsers = filterOutEmptyAndDuplicateUsers(networkingWorkspaceUsers);

            using var db = CreateDbContext();
            // Loads the users and groups together with their workspace lists and group members,
            // which the callbacks edit in memory.
            var workspaces = db.Workspaces.AsSplitQuery()
                .Include(ws => ws.UserAccounts).ThenInclude(user => user.Workspaces)
                .Include(ws => ws.UserAccountGroups).ThenInclude(group => group.Workspaces)
                .Include(ws => ws.UserAccountGroups).ThenInclude(group => group.Users);
            var workspace = workspaces.FirstOrDefault(ws => ws.Id == this.workspaceId);

            // An unknown workspace ends the run with nothing saved and no cleanup.
            if (workspace == null)
                return;

            // Users go first: new users added here sit in the context's Local view, which
            // processUserGroups reads to resolve members.
            processUsers(networkingWorkspaceUsers, db, workspace);
            processUserGroups(networkingWorkspaceUserGroups, db, workspace);

            workspace.UsersLastFetchedAt = currentTime;
            db.SaveChanges();
            // Runs after SaveChanges so that the removed links are already in the database when
            // workspaces are counted.
            cleanupUsersAndGroupsWithoutReferenceToWorkspace();
        }

        private void processUsers(IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers, WeldezaDatabase db, Workspace workspace)
        {
            // Indexes every stored user across all workspaces, so a user already known from
            // another workspace is linked rather than created twice; a repeated ServerId makes
            // ToDictionary throw.
            var userAccountsByServerId = db.UserAccounts.ToDictionary(ua => ua.ServerId);

            networkingWorkspaceUsers.CompareWith(
                workspace.UserAccounts,
                networkUser => networkUser.Id,
                dbUser => dbUser.ServerId,
                networkUser => createDbUser(networkUser, workspace, userAccountsByServerId, db),
                updateDbUser,
                deleteDbUser);
        }

        private void processUserGroups(IEnumerable<INetworkingUserGroup> networkingWorkspaceUserGroups, WeldezaDatabase db, Workspace workspace)
        {
            var userGroupsByServerId = db.UserAccountGroups.Include(u => u.Users).ToDictionary(g => g.ServerId);
            // Local holds only the users this context loaded or added, which covers every user
            // fetched in processUsers, including ones just created and not yet saved.
            var usersByServerId = db.UserAccounts.Local.ToDictionary(u => u.ServerId);

            networkingWorkspaceUserGroups.CompareWith(
                workspace.UserAccountGroups,
                networkUserGroup => networkUserGroup.Id,
                dbUserGroup => dbUserGroup.ServerId,
                networkUserGroup => createDbUserGroup(networkUserGroup, workspace, userGroupsByServerId, usersByServerId, db),
                (networkingUser, dbUser) => updateDbUserGroup(networkingUser, usersByServerId, dbUser),
                deleteDbUserGroup);
        }

        /// <summary>
        /// Drops users without a name and keeps one entry per id.
        /// </summary>
        private static IEnumerable<INetworkingUserAccount> filterOutEmptyAndDuplicateUsers(IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers)
            => networkingWorkspaceUsers
            .Where(u => !string.IsNullOrEmpty(u.Name))
            .DistinctBy(u => u.Id);

        #region Helpers

        private void createDbUser(INetworkingUserAccount userAccount, Workspace workspace, Dictionary<long, UserAccount> userAccountsByServerId, WeldezaDatabase db)
        {
            if (!userAccount.IsActive)
                return;

            // A user already stored for another workspace is reused; only an unknown server id
            // creates a new row.
            if (!userAccountsByServerId.TryGetValue(userAccount.Id, out var dbUser))
            {
                dbUser = new UserAccount
                {
                    Name = userAccount.Name,
                    Email = userAccount.Email,
                    ServerId = userAccount.Id,
                };
                db.UserAccounts.Add(dbUser);
            }

            workspace.UserAccounts.Add(dbUser);
        }

        private void updateDbUser(INetworkingUserAccount networkWorkspaceUser, UserAccount user)
        {
            // A user who has turned inactive is treated as a removal and loses only this
            // workspace's link.
            if (!networkWorkspaceUser.IsActive)
            {
                deleteDbUser(user);
                return;
            }

            user.Name = networkWorkspaceUser.Name;
            user.Email = networkWorkspaceUser.Email;
        }

        private void deleteDbUser(UserAccount user)
        {
            // The user row stays; only the link to this workspace goes, and the cleanup pass
            // decides whether the row is deleted.
            user.Workspaces.RemoveAll(ws => ws.Id == this.workspaceId);
            usersCleanupNeeded = true;
        }

        private void createDbUserGroup(INetworkingUserGroup userGroup, Workspace workspace, Dictionary<long, UserAccountGroup> userGroupsByServerId, Dictionary<long, UserAccount> usersByServerId, WeldezaDatabase db)
        {
            // The group lookup covers every workspace, so a group shared with another workspace is
            // reused rather than added again.
            if (!userGroupsByServerId.TryGetValue(userGroup.Id, out var dbUserGroup))
            {
                dbUserGroup = new UserAccountGroup
                {
                    Name = userGroup.Name,
                    ServerId = userGroup.Id,
                };

                db.UserAccountGroups.Add(dbUserGroup);
            }

            updateUsersFromGroupPayload(userGroup, dbUserGroup, usersByServerId);
            workspace.UserAccountGroups.Add(dbUserGroup);
        }

        private void updateDbUserGroup(INetworkingUserGroup networkUserGroup, Dictionary<long, UserAccount> usersByServerId, UserAccountGroup group)
        {
            group.Name = networkUserGroup.Name;
            updateUsersFromGroupPayload(networkUserGroup, group, usersByServerId);
        }

        private void deleteDbUserGroup(UserAccountGroup group)
        {
            // As in deleteDbUser, only this workspace's link is removed, and the row is left to
            // the cleanup pass.
            group.Workspaces.RemoveAll(ws => ws.Id == this.workspaceId);
            userGroupsCleanupNeeded = true;
        }

        private void updateUsersFromGroupPayload(INetworkingUserGroup networkUserGroup, UserAccountGroup group, Dictionary<long, UserAccount> usersByServerId)
        {
            // No update callback is given, because a membership can only be added or removed.
            networkUserGroup.Users.CompareWith(
                group.Users,
                networkUser => networkUser.Id,
                dbUser => dbUser.ServerId,
                networkUser => addUserToGroup(networkUser, group, usersByServerId),
                update: null,
                delete: dbUser => removeUserFromGroup(dbUser, group));
        }

        private void addUserToGroup(INetworkingUserGroupUser networkUser, UserAccountGroup group, Dictionary<long, UserAccount> usersByServerId)
        {
            // A member whose server id is not among the context's users is skipped, so the group
            // can end up with fewer members than the payload lists.
            if (!usersByServerId.TryGetValue(networkUser.Id, out var userAccount))
                return;

            group.Users.Add(userAccount);
        }

        private void removeUserFromGroup(UserAccount user, UserAccountGroup group)
            => group.Users.Remove(user);

        /// <summary>
        /// This is a heavy operation, especially if a client has may accounts managed (over 50 or 100).
        /// We need it, because from the the client's perspective the user needs to exist only in the workspaces that he is active in.
        /// From the WorkspaceInformation response, the user will be "missing" in the deactivated user's workspace.
        /// In order for the user table not to accumulate rows of deactivated users in workspaces that they don't belong to we need to have cleanup
        /// of those users that don't have workspaces.
        /// We can't wait for the user data to come from the workspace data to delete deactivated users because in the case with UserAccountGroup,
        /// a single response will cause both the deletion of the user from all workspaces and the assignment of users to a different group.
        /// </summary>
        private void cleanupUsersAndGroupsWithoutReferenceToWorkspace()
        {
            using var db = CreateDbContext();
            // Both checks count workspace links in the database, so a user or group still linked
            // to any other workspace is kept.
            if (usersCleanupNeeded)
                db.UserAccounts.Where(u => u.Workspaces.Count == 0).MarkForDeletion(db);

            if (userGroupsCleanupNeeded)
                db.UserAccountGroups.Where(g => g.Workspaces.Count == 0).MarkForDeletion(db);

            db.SaveChanges();
        }
        #endregion
    }
}
