using Weldeza.Core.Services;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Login
{
    /// <summary>
    /// Builds the Weldeza API for a set of credentials. Every API shares the app's HTTP client
    /// (with its proxy and token refresh); the web socket, which bypasses that client, gets the
    /// proxy settings and the installation's identity itself.
    /// </summary>
    public sealed class ApiFactory : IApiFactory
    {
        private readonly ApiEnvironment environment;
        private readonly UserAgent userAgent;
        private readonly HttpClientProvider httpClientProvider;
        private readonly ISettingsStorage<ProxySettings> proxySettings;
        private readonly string installationId;
        private readonly IPlatformInfo platformInfo;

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
            this.installationId = installationId;
            this.platformInfo = platformInfo;
        }

        public IWeldezaApi CreateApiWith(Credentials credentials, ILog log, ITimeService timeService)
            => WeldezaApiFactory.With(
                new ApiConfiguration(environment, credentials, userAgent),
                httpClientProvider,
                () => proxySettings.CurrentValue,
                installationId,
                platformInfo.OperatingSystem,
                log,
                () => timeService.CurrentDateTime);
    }
}
