/*
 * Publishes the HttpClient the app uses and builds a replacement whenever the stored proxy
 * settings change to a different value. Each client sends through an AuthenticationHandler that
 * wraps a HttpClientHandler. That inner handler is set up for gzip and deflate decompression, TLS
 * 1.2 and the current proxy settings. The client adds the app's user agent to its default headers.
 * The base class is handed the stream of newly built clients, one per distinct settings value.
 */
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Net.Security;
using System.Security.Authentication;
using Weldeza.Core.Login;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Networking.Network.Proxy;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Services
{
    public class HttpClientProvider : RelayObservableValue<HttpClient>
    {
        /// <summary>
        /// A new client is built from the current proxy settings at once and again whenever they
        /// change, so later requests go through the new proxy.
        /// </summary>
        public HttpClientProvider(
            IUserAccessManager userAccessManager,
            IAnalyticsService analyticsService,
            ISettingsStorage<ProxySettings> proxySettings,
            UserAgent userAgent)
            : base(proxySettings.ValueObservable()
                .DistinctUntilChanged()
                .Select(settings => createHttpClient(userAccessManager, analyticsService, settings, userAgent)))
        {
        }

        /// <summary>
        /// No client is reused across settings values: each distinct value creates a new handler
        /// chain, so one client keeps the settings it was built with.
        /// </summary>
        private static HttpClient createHttpClient(
            IUserAccessManager userAccessManager,
            IAnalyticsService analyticsService,
            ProxySettings settings,
            UserAgent userAgent)
        {
            var httpMessageHandler = constructHttpMessageHandler(userAccessManager, analyticsService, settings);
            var httpClient = new HttpClient(httpMessageHandler);
            // ParseAdd throws a FormatException if the user agent string is not a valid product
            // list, and that would fail client creation.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent.ToString());
            return httpClient;
        }

        private static HttpMessageHandler constructHttpMessageHandler(
            IUserAccessManager userAccessManager,
            IAnalyticsService analyticsService,
            ProxySettings settings)
        {
            // Only TLS 1.2 is enabled, so a server that offers no TLS 1.2 fails the handshake.
            var httpClientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                SslProtocols = SslProtocols.Tls12
            };

            // The proxy is set on the inner handler before it is handed to AuthenticationHandler.
            // The wrapper, not this handler, is what the client receives.
            httpClientHandler.ApplyProxySettings(settings);
            if (settings.IgnoreSSL)
                httpClientHandler.ServerCertificateCustomValidationCallback = serverCertificateValidationCallback;

            var authenticationHandler =
                new AuthenticationHandler(userAccessManager, analyticsService, httpClientHandler);

            return authenticationHandler;
        }

        private static bool serverCertificateValidationCallback(
            HttpRequestMessage request,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            SslPolicyErrors errors) => true;
    }
}
