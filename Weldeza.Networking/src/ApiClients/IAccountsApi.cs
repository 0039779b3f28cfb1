using System;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Networking.ApiClients
{
    /// <summary>
    /// Browser sign-in with PKCE (S256): the login page redirects to the redirect URI with a code
    /// and the state, and the code is exchanged for tokens with the verifier.
    /// </summary>
    public interface IAccountsApi
    {
        string GetState();

        string GetCodeVerifier();

        string GetCodeChallenge(string codeVerifier);

        Uri GetSuccessRedirectUri(string customUriScheme);

        /// <summary>
        /// signUp opens the sign-up page; provider names a single sign-on provider ("sso",
        /// "google", "apple") to sign in with.
        /// </summary>
        Uri GetLoginUri(string state, string codeChallenge, Uri redirectUri, bool resetPassword = false, bool email = false, bool manual = true, bool signUp = false, string provider = null);

        Task<INetworkingOAuthToken> GetAccessToken(string code, string codeVerifier, Uri redirectUri);

        /// <summary>
        /// A POST to this URI, with no body and no authorization, answers with new tokens.
        /// </summary>
        Uri GetRefreshTokenUri(string refreshToken);
    }
}
