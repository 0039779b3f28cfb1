using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class WorkspacesApi : IWorkspacesApi
    {
        private readonly ApiClient client;

        public WorkspacesApi(ApiClient client)
        {
            this.client = client;
        }

        public Task<INetworkingUserAccount[]> GetActiveUsersInWorkspace(long workspaceServerId)
            => client.Send<INetworkingUserAccount[]>(HttpMethod.Get, $"api/v9/workspaces/{workspaceServerId}/users?active=true");

        public Task<INetworkingUserGroup[]> GetUserGroupsInWorkspace(long organizationServerId, long workspaceServerId)
            => client.Send<INetworkingUserGroup[]>(HttpMethod.Get, $"api/v9/organizations/{organizationServerId}/workspaces/{workspaceServerId}/groups");
    }
}
