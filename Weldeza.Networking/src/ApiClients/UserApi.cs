using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class UserApi : IUserApi
    {
        private readonly ApiClient client;

        public UserApi(ApiClient client)
        {
            this.client = client;
        }

        public Task<INetworkingUser> Get() => client.Send<INetworkingUser>(HttpMethod.Get, "api/v9/me");

        public Task Logout() => client.Send(HttpMethod.Post, "api/v9/me/logout");

        public Task CloseAccount() => client.Send(HttpMethod.Delete, "api/v9/me");
    }
}
