using Weldeza.Core.Services;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Login
{
    /// <summary>
    /// Builds the Weldeza API for a set of credentials. Every API sends its requests through the
    /// app's HTTP client, which carries the proxy settings and renews a rejected token; its
    /// websocket, which bypasses that client, reads the proxy settings itself. The Networking API
    /// takes no installation or platform values, so those constructor arguments are not kept.
    /// </summary>
    public sealed class ApiFactory : IApiFactory
    {
        private readonly ApiEnvironment environment;
        private readonly UserAgent userAgent;
        private readonly HttpClientProvider httpClientProvider;
        private readonly ISettingsStorage<ProxySettings> proxySettings;

        public ApiFactory(
            ApiEnvironment environment,
            UserAgent userAgent,
            HttpClientProvider httpClientProvider,
            ISettingsStorage<ProxySettings> proxySettings,
            string installationId,
            IPlatformInfo platformInfo)
        {
            this.environment = environment;
            this.userAgent = userAgent;
            this.httpClientProvider = httpClientProvider;
            this.proxySettings = proxySettings;
        }

        /// <summary>
        /// The log and the clock are the caller's; the API reports through its own exceptions and
        /// reads no time, so neither is passed on.
        /// </summary>
        public IWeldezaApi CreateApiWith(Credentials credentials, ILog log, ITimeService timeService)
            => WeldezaApiFactory.With(new ApiConfiguration(environment, credentials, userAgent), httpClientProvider, proxySettings);
    }
}
