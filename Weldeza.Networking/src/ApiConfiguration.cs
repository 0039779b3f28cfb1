using System;
using Weldeza.Networking.Network;

namespace Weldeza.Networking
{
    /// <summary>
    /// The root URL is fixed when the configuration is made.
    /// </summary>
    public sealed class ApiConfiguration
    {
        public ApiEnvironment Environment { get; }
        public Credentials Credentials { get; }
        public UserAgent UserAgent { get; }
        public Uri Root { get; }

        public ApiConfiguration(ApiEnvironment environment, Credentials credentials, UserAgent userAgent)
        {
            Environment = environment;
            Credentials = credentials;
            UserAgent = userAgent;
            Root = ApiRoot.For(environment);
        }
    }
}
