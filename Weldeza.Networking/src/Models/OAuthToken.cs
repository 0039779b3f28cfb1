using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.Models
{
    /// <summary>
    /// The token pair the token endpoint answers with (access_token, refresh_token).
    /// </summary>
    public class OAuthToken : INetworkingOAuthToken
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
