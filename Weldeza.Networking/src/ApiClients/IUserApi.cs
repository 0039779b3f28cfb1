using System.Threading.Tasks;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.ApiClients
{
    public interface IUserApi
    {
        Task<INetworkingUser> Get();

        /// <summary>
        /// Revokes the tokens of this session.
        /// </summary>
        Task Logout();

        /// <summary>
        /// Deletes the account; its tokens stop working.
        /// </summary>
        Task CloseAccount();
    }
}
