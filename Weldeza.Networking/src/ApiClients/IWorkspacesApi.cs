using System.Threading.Tasks;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.ApiClients
{
    public interface IWorkspacesApi
    {
        Task<INetworkingUserAccount[]> GetActiveUsersInWorkspace(long workspaceServerId);

        Task<INetworkingUserGroup[]> GetUserGroupsInWorkspace(long organizationServerId, long workspaceServerId);
    }
}
