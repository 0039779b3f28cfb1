using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared;

namespace Weldeza.Networking.Network
{
    /// <summary>
    /// Sends requests to the API root through the current HttpClient, with the current access
    /// token, and turns failures into the exceptions of Weldeza.Networking.Exceptions.
    /// </summary>
    internal sealed class ApiClient
    {
        private const string serviceLevelHeader = "X-Service-Level";

        private readonly IObservableValue<HttpClient> httpClient;
        private readonly Action<ServiceLevel> onServiceLevel;

        public ApiConfiguration Configuration { get; }

        public ApiClient(ApiConfiguration configuration, IObservableValue<HttpClient> httpClient, Action<ServiceLevel> onServiceLevel = null)
        {
            Ensure.Argument.IsNotNull(configuration, nameof(configuration));
            Ensure.Argument.IsNotNull(httpClient, nameof(httpClient));

            Configuration = configuration;
            this.httpClient = httpClient;
            this.onServiceLevel = onServiceLevel;
        }

        public Uri Url(string path) => new Uri(Configuration.Root, path);

        /// <summary>
        /// A null body sends a request with no content. An empty answer returns default(T).
        /// </summary>
        public async Task<T> Send<T>(HttpMethod method, string path, object body = null)
            => (await Send(method, path, body == null ? null : json(body))).As<T>();

        public Task<JToken> Send(HttpMethod method, string path, JToken body) => Send(method, path, json(body));

        /// <summary>
        /// Null when the answer has no body.
        /// </summary>
        public async Task<JToken> Send(HttpMethod method, string path, HttpContent content = null)
        {
            // Network failures become OfflineException here, because wrapNetworkErrors is true.
            var text = await SendRaw(method, Url(path), content, wrapNetworkErrors: true);
            return string.IsNullOrWhiteSpace(text) ? null : Json.Deserialize<JToken>(text);
        }

        public async Task<string> SendRaw(HttpMethod method, Uri url, HttpContent content, bool wrapNetworkErrors)
        {
            // Disposing the request also disposes its content, so an HttpContent passed in cannot
            // be sent twice.
            using var request = new HttpRequestMessage(method, url) { Content = content };
            // With no access token, the request goes out without an Authorization header.
            if (Configuration.Credentials?.AccessToken is string token)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // Read on every call, so a replaced HttpClient is used from the next request on.
            var client = httpClient.CurrentValue ?? throw new InvalidOperationException("No HttpClient is available.");
            // Skipped when the client already has a default User-Agent, so the value is not sent
            // twice.
            if (!client.DefaultRequestHeaders.UserAgent.Any() && Configuration.UserAgent != null)
                request.Headers.UserAgent.ParseAdd(Configuration.UserAgent.ToString());

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request);
            }
            catch (Exception e) when (wrapNetworkErrors && e is HttpRequestException or TaskCanceledException or TimeoutException)
            {
                throw new OfflineException(e);
            }

            using (response)
            {
                // The body is read before the status check so ApiException gets it. The service
                // level header is therefore reported for failed answers too.
                var body = await response.Content.ReadAsStringAsync();
                if (response.Headers.TryGetValues(serviceLevelHeader, out var levels))
                    ReportServiceLevel(levels.FirstOrDefault());

                if (!response.IsSuccessStatusCode)
                    throw ApiException.For(method, url, response.StatusCode, body);

                return body;
            }
        }

        public void ReportServiceLevel(string level)
        {
            // A missing or unknown level is ignored, and matching ignores case.
            if (onServiceLevel != null && Enum.TryParse<ServiceLevel>(level, true, out var serviceLevel))
                onServiceLevel(serviceLevel);
        }

        private static HttpContent json(object body)
            => new StringContent(body is JToken token ? token.ToString(Newtonsoft.Json.Formatting.None) : Json.Serialize(body),
                System.Text.Encoding.UTF8, "application/json");
    }
}
