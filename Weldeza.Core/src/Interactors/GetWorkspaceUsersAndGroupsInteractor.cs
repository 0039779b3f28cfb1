/*
 * Produces a workspace's users and groups as an observable that does its work once per
 * subscription and hands a single result to the observer through CompleteWith. It serializes every
 * run across all instances with one static semaphore. Each run loads the workspace, compares its
 * last-fetch time with the one-hour period, and then does one of two things. If the data is stale,
 * it fetches users and groups from the API in parallel, writes them to the database with the
 * current time, and reads them back. Otherwise it reads the stored data. A missing workspace,
 * missing server ids or a failed fetch all yield WorkspaceUsersAndGroups.Empty.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Networking;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal class GetWorkspaceUsersAndGroupsInteractor : InteractorBase<IObservable<WorkspaceUsersAndGroups>>
    {
        /// <summary>
        /// Minimum gap between API refreshes. Example: if the last fetch was at 10:00, a run at
        /// 10:59 reads the cache and a run at 11:00 refreshes.
        /// </summary>
        private static readonly TimeSpan fetchThrottlePeriod = TimeSpan.FromHours(1);
        /// <summary>
        /// Static with a count of 1, so runs for different workspaces and different instances also
        /// wait on each other.
        /// </summary>
        private static readonly SemaphoreSlim fetchSemaphore = new SemaphoreSlim(1, 1);

        private readonly long workspaceId;
        private readonly ITimeService timeService;
        private readonly IDatabaseQueryFactory queryFactory;
        private readonly IWeldezaApi api;

        public GetWorkspaceUsersAndGroupsInteractor(
            ILog log,
            long workspaceId,
            ITimeService timeService,
            IDatabaseQueryFactory queryFactory,
            IWeldezaApi api)
            : base(log)
        {
            this.workspaceId = workspaceId;
            this.timeService = timeService;
            this.queryFactory = queryFactory;
            this.api = api;
        }

        protected override IObservable<WorkspaceUsersAndGroups> ExecuteInteractor()
            => Observable.Create<WorkspaceUsersAndGroups>(getWorkspaceUsersAndRefreshCacheIfNeeded);

        private async Task<IDisposable> getWorkspaceUsersAndRefreshCacheIfNeeded(IObserver<WorkspaceUsersAndGroups> observer)
        {
            // Taken before the workspace is read, so the staleness check and any refresh happen as
            // one step per run.
            await fetchSemaphore.WaitAsync();

            try
            {
                var workspace = await getWorkspace();
                // Null means no workspace has this local id together with a server id (see
                // getWorkspace).
                if (workspace == null)
                {
                    observer.CompleteWith(WorkspaceUsersAndGroups.Empty);
                    return Disposable.Empty;
                }

                var usersAndGroups = shouldUsersAndGroupsCacheBeRefreshed(workspace.UsersLastFetchedAt)
                    ? await refreshCacheOfUsersAndGroups(workspace)
                    : await getCurrentlyKnownWorkspaceUsers();

                observer.CompleteWith(usersAndGroups);
                return Disposable.Empty;
            }
            finally
            {
                // Released in finally, so a throwing query or update cannot leave later runs
                // blocked forever.
                fetchSemaphore.Release();
            }
        }

        private async Task<Workspace> getWorkspace()
        {
            // Passes true, the same flag ObserveWorkspaceChangesInteractor forwards as
            // onlyAccessible. FirstOrDefault returns null when nothing matches.
            return await queryFactory.Workspaces
                .Get(true)
                .Execute()
                .Select(ws => ws.FirstOrDefault(a => a.Id == this.workspaceId && a.ServerId.HasValue));
        }

        private async Task<WorkspaceUsersAndGroups> refreshCacheOfUsersAndGroups(Workspace workspace)
        {
            var (workspaceServerId, organizationServerId) = (0L, 0L);

            // getWorkspace already required ServerId, but the value is unwrapped again here to get
            // a non-nullable long.
            if (workspace.ServerId is long value)
            {
                workspaceServerId = value;
            }
            else
            {
                return WorkspaceUsersAndGroups.Empty;
            }

            // A workspace without an organization, or whose organization has no server id, gives
            // the empty result without any network call.
            if (workspace.Organization?.ServerId is long orgId)
            {
                organizationServerId = orgId;
            }
            else
            {
                return WorkspaceUsersAndGroups.Empty;
            }

            // Both calls may fail, in that case we will return null here.
            var networkingUsersTask = getActualWorkspaceUsersFromApi(workspaceServerId);
            // Both requests start before either is awaited, so they run concurrently. The groups
            // call takes the organization id first.
            var networkingGroupsTask = getActualWorkspaceUsersGroupsFromApi(workspaceServerId, organizationServerId);

            var networkingUsers = await networkingUsersTask;
            var networkingGroups = await networkingGroupsTask;

            // Some calls to the api might have failed, to avoid partially updated
            // caches, we can return before updating the local cache.
            if (networkingUsers == null || networkingGroups == null)
                return WorkspaceUsersAndGroups.Empty;

            // The result is read back from the database after the write, so callers always receive
            // the stored form rather than the API models.
            await updateLocalWorkspaceUsers(networkingUsers, networkingGroups);
            return await getCurrentlyKnownWorkspaceUsers();
        }

        private async Task<INetworkingUserAccount[]> getActualWorkspaceUsersFromApi(long workspaceServerId)
            => await Weldeza.Shared.Extensions.TaskExtensions.ReturnDefaultOnFailure(
                () => api.Workspaces.GetActiveUsersInWorkspace(workspaceServerId));

        private async Task<INetworkingUserGroup[]> getActualWorkspaceUsersGroupsFromApi(long workspaceServerId,
            long organizationServerId)
            => await Weldeza.Shared.Extensions.TaskExtensions.ReturnDefaultOnFailure(
                () => api.Workspaces.GetUserGroupsInWorkspace(organizationServerId, workspaceServerId));

        /// <summary>
        /// Stamps the write with the current time, passed together with the users and groups.
        /// </summary>
        private Task updateLocalWorkspaceUsers(INetworkingUserAccount[] networkingUsers, INetworkingUserGroup[] networkingUserGroups)
            => queryFactory.Workspaces
                .UpdateWorkspaceUsersAndGroups(workspaceId, timeService.CurrentDateTime,
                    networkingUsers, networkingUserGroups)
                .Execute();

        private Task<WorkspaceUsersAndGroups> getCurrentlyKnownWorkspaceUsers()
            => queryFactory.Workspaces.GetUsersAndGroups(workspaceId, true).Execute();

        /// <summary>
        /// A null timestamp becomes MinValue, so a workspace that was never fetched always
        /// refreshes. Example: lastFetch 11:45 gives 12:45, so a call at 12:30 returns false.
        /// </summary>
        private bool shouldUsersAndGroupsCacheBeRefreshed(DateTimeOffset? usersLastFetchedAt)
        {
            var lastFetch = usersLastFetchedAt ?? DateTimeOffset.MinValue;
            return timeService.CurrentDateTime >= lastFetch + fetchThrottlePeriod;
        }
    }
}
