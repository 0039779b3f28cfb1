using System;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Networking.Models;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Core.Login
{
    /// <summary>
    /// Owns the signed-in session: the saved tokens, the API that carries them and the events
    /// that tell the app a user signed in or out.
    /// </summary>
    public interface IUserAccessManager
    {
        IObservable<LoggedInUser> UserLoggedIn { get; }

        IObservable<Unit> UserLoggedOut { get; }

        /// <summary>
        /// True while a user is signed in in this run of the app.
        /// </summary>
        bool CheckIfLoggedIn();

        /// <summary>
        /// Signs in with the token the accounts API handed out for the browser sign-in.
        /// </summary>
        Task<LoginResult> Login(INetworkingOAuthToken token);

        /// <summary>
        /// Signs in again with the tokens saved by an earlier run, without asking the server.
        /// </summary>
        Task LoginWithSavedCredentials();

        /// <summary>
        /// Null when no token is saved.
        /// </summary>
        string GetSavedAccessToken();

        /// <summary>
        /// Null when no refresh token is saved.
        /// </summary>
        Uri GetRefreshTokenUri();

        Task RefreshToken(OAuthToken token);

        /// <summary>
        /// Forgets the saved tokens and announces the logout.
        /// </summary>
        void OnUserLoggedOut();
    }
}
