using System;

namespace Weldeza.Networking
{
    public enum ApiEnvironment
    {
        Production,
        Staging
    }

    internal static class ApiRoot
    {
        /// <summary>
        /// When set, this environment variable replaces the root URL of every environment, so a
        /// run can be pointed at another server (for example the stand-in on 127.0.0.1).
        /// </summary>
        public const string Variable = "WELDEZA_API_URL";

        public static Uri For(ApiEnvironment environment)
        {
            var root = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrWhiteSpace(root))
                root = environment == ApiEnvironment.Production ? "https://track.example/" : "https://track-staging.example/";

            return new Uri(root.TrimEnd('/') + "/");
        }
    }
}
