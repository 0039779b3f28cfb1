/*
 * Query factory for workspaces, their feature permissions, and their users and groups. Get
 * defaults to accessible workspaces only. The feature check comes as a yes or no for one workspace
 * and as the set of matching workspace ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Storage.Queries
{
    public interface IWorkspacesDatabaseQueryFactory
    {
        IQuery<Task<ImmutableList<Workspace>>> Get(bool onlyAccessible = true);
        IQuery<Task<Unit>> CreateDefault();
        IQuery<Task<Workspace>> GetDefault();
        IQuery<Task<bool>> IsFeaturePermissionAvailable(long workspaceId, Feature feature);
        IQuery<Task<HashSet<long>>> GetWorkspacesWithFeaturePermissionAvailable(Feature feature);
        IQuery<Task<WorkspaceUsersAndGroups>> GetUsersAndGroups(long workspaceId, bool excludeSelf);
        /// <summary>
        /// The caller passes in the current time, so the caller supplies the time value this update
        /// works with.
        /// </summary>
        IQuery<Task> UpdateWorkspaceUsersAndGroups(
            long workspaceId,
            DateTimeOffset currentTime,
            IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers,
            IEnumerable<INetworkingUserGroup> networkingWorkspaceUserGroups);
    }
}
