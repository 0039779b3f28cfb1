using System;

namespace Weldeza.Networking.Network
{
    /// <summary>
    /// The access token is read anew for every request and websocket connection, so a refreshed
    /// token is used at once.
    /// </summary>
    public sealed class Credentials
    {
        private readonly Func<string> accessToken;

        private Credentials(Func<string> accessToken)
        {
            this.accessToken = accessToken;
        }

        public static Credentials None { get; } = new Credentials(() => null);

        public static Credentials WithAccessToken(Func<string> accessToken) => new Credentials(accessToken);

        internal string AccessToken => accessToken();
    }
}
