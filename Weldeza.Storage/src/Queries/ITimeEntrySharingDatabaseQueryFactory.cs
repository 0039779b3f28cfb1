/*
 * Query factory that updates references to unknown users for the given workspaces. It returns the
 * set of workspace ids whose entities reference unknown users.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Weldeza.Storage.Queries;

public interface ITimeEntrySharingDatabaseQueryFactory
{
    IQuery UpdateReferencesUnknownUsersInTimeEntriesAndInvitations(IEnumerable<long> workspaceIds);
    IQuery<Task<HashSet<long>>> GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsers();
}
