/*
 * Rebuilds the invitee lists of shared time-entry invitations and time entries that have
 * ReferencesUnknownUsers set, within the given workspaces. One map of workspace users, keyed by
 * workspace and server user id, is built first and reused for both passes. Each record's list is
 * recreated from its stored server ids, and the flag stays set only if some id still has no local
 * account. All changes are written by the single SaveChanges at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing
{
    internal class UpdateReferencesUnknownUsersInTimeEntriesAndInvitationsQuery : DbQuery
    {
        private readonly IEnumerable<long> workspacesIds;

        public UpdateReferencesUnknownUsersInTimeEntriesAndInvitationsQuery(
            DbQueryContext context,
            IEnumerable<long> workspacesIds
        ) : base(context)
        {
            this.workspacesIds = workspacesIds;
        }

        protected override void ExecuteQuery()
        {
            using var db = CreateDbContext();

            var workspaceUsers = db.UserAccounts.GetWorkspaceUsersMap();

            db.SharedTimeEntryInvitations
                .Include(i => i.Invitees)
                .WhereWorkspaceIdIn(workspacesIds)
                .Where(i => i.ReferencesUnknownUsers)
                .AsEnumerable()
                .ForEach(i => updateInvitation(i, workspaceUsers));

            db.TimeEntries
                .Include(te => te.Invitees)
                .WhereWorkspaceIdIn(workspacesIds)
                .Where(te => te.ReferencesUnknownUsers)
                .AsEnumerable()
                .ForEach(te => updateTimeEntry(te, workspaceUsers));

            db.SaveChanges();
        }

        private void updateInvitation(
            SharedTimeEntryInvitation invitation,
            Dictionary<WorkspaceUserKey, UserAccount> workspaceUsers
        )
        {
            // Starting from an empty list drops stale invitees. For example, with server ids 5 and
            // 9 where only 5 has an account in this workspace, Invitees ends up holding that one
            // account and ReferencesUnknownUsers is set back to true.
            invitation.Invitees = new List<UserAccount>();
            invitation.ReferencesUnknownUsers = false;

            foreach (long inviteeServerId in invitation.InviteesServerIds)
            {
                var key = new WorkspaceUserKey(invitation.WorkspaceId, inviteeServerId);

                if (workspaceUsers.TryGetValue(key, out var userAccount))
                {
                    invitation.Invitees.Add(userAccount);
                }
                else
                {
                    invitation.ReferencesUnknownUsers = true;
                }
            }
        }

        private void updateTimeEntry(
            TimeEntry timeEntry,
            Dictionary<WorkspaceUserKey, UserAccount> workspaceUsers
        )
        {
            // This is the same rebuild as for invitations, but it is driven by
            // SharedWithServerUserIds. An empty id list leaves no invitees and clears the flag.
            timeEntry.Invitees = new List<UserAccount>();
            timeEntry.ReferencesUnknownUsers = false;

            foreach (long inviteeServerId in timeEntry.SharedWithServerUserIds)
            {
                var key = new WorkspaceUserKey(timeEntry.WorkspaceId, inviteeServerId);

                if (workspaceUsers.TryGetValue(key, out var userAccount))
                {
                    timeEntry.Invitees.Add(userAccount);
                }
                else
                {
                    timeEntry.ReferencesUnknownUsers = true;
                }
            }
        }
    }
}
