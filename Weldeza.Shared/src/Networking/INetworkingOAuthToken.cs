/*
 * Holds an access token and a refresh token, both as settable strings.
 */
namespace Weldeza.Shared.Models.Networking
{
    public interface INetworkingOAuthToken
    {
        string AccessToken { get; set; }

        string RefreshToken { get; set; }
    }
}
