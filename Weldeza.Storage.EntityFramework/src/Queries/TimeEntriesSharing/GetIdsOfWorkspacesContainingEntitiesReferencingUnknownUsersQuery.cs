/*
 * Collects the ids of workspaces that have at least one shared time entry invitation or time entry
 * flagged as referencing unknown users. Both sources are merged into one set, so a workspace
 * flagged in both appears once, and the set is empty when nothing is flagged.
 */
using System.Linq;
using System.Collections.Generic;

namespace Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing
{
    internal class GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsersQuery : DbQuery<HashSet<long>>
    {
        public GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsersQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override HashSet<long> ExecuteQuery()
        {
            using var db = CreateDbContext();

            var workspacesContainingInvitationsReferencingUnknownUsers = db.SharedTimeEntryInvitations
                .Where(i => i.ReferencesUnknownUsers)
                .Select(i => i.WorkspaceId)
                .ToHashSet();

            // This stays a query and is enumerated by UnionWith below, while the context is still
            // open.
            var workspacesContainingTimeEntriesReferencingUnknownUsers = db.TimeEntries
                .Where(i => i.ReferencesUnknownUsers)
                .Select(i => i.WorkspaceId);

            workspacesContainingInvitationsReferencingUnknownUsers.UnionWith(workspacesContainingTimeEntriesReferencingUnknownUsers);
            return workspacesContainingInvitationsReferencingUnknownUsers;
        }
    }
}
