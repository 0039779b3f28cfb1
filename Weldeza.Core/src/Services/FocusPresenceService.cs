/*
 * Asks the Focus account metadata endpoint whether the signed-in user has a desktop presence entry
 * with a plausible last-seen time. The constructor picks the endpoint from the API environment and
 * builds its own HttpClient with a five-second timeout, optionally over an injected handler.
 * WasFocusDesktopAppUsed sends the saved access token as a bearer token in a GET request. It then
 * deserializes the JSON into the nested private classes and tests each presence entry with
 * isValidDesktopPresence. A missing token, an HTTP error or an exception is logged and reported as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Weldeza.Core.Login;
using Weldeza.Networking;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Services
{
    public class FocusPresenceService : IFocusPresenceService
    {
        private const string desktopPlatform = "desktop";

        private static readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(5);

        private readonly IUserAccessManager userAccessManager;
        private readonly HttpClient httpClient;
        private readonly Uri metadataUri;
        private readonly ILog log;

        public FocusPresenceService(
            IUserAccessManager userAccessManager,
            ApiEnvironment apiEnvironment,
            ILog log,
            HttpMessageHandler httpMessageHandler = null)
        {
            this.userAccessManager = userAccessManager;
            this.log = log;

            // With an injected handler the requests go through it; otherwise a default client is
            // created. Either way the client is held for the life of this service.
            httpClient = httpMessageHandler == null ? new HttpClient() : new HttpClient(httpMessageHandler);
            httpClient.Timeout = requestTimeout;

            metadataUri = getMetadataUri(apiEnvironment);
        }

        /// <summary>
        /// Returns true only when at least one entry passes isValidDesktopPresence. A missing
        /// token, a non-success status, a null body or list, or any exception, including the
        /// five-second timeout, gives false, so "not used" and "unknown" look the same to callers.
        /// </summary>
        public async Task<bool> WasFocusDesktopAppUsed()
        {
            try
            {
                var accessToken = userAccessManager.GetSavedAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    log.Warning("Focus presence check skipped: no OAuth access token available.");
                    return false;
                }

                using var request = new HttpRequestMessage(HttpMethod.Get, metadataUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    log.Warning($"Focus presence check failed: HTTP {(int)response.StatusCode}.");
                    return false;
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var metadata = JsonConvert.DeserializeObject<UserMetadata>(json);

                // The null-conditionals cover a JSON body of null and a missing platform_presence
                // field, and an empty list makes Any false.
                return metadata?.PlatformPresence?.Any(isValidDesktopPresence) ?? false;
            }
            catch (Exception exception)
            {
                log.Warning("Focus presence check failed: " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// An entry counts only if its platform is exactly "desktop" (case-sensitive), it has a
        /// timestamp, and that timestamp is neither MinValue nor in the future. For example, a
        /// last_seen_at one minute ahead of the local clock is rejected.
        /// </summary>
        private static bool isValidDesktopPresence(PlatformPresence presence)
            => presence.Platform == desktopPlatform &&
               presence.LastSeenAt.HasValue &&
               presence.LastSeenAt.Value > DateTimeOffset.MinValue &&
               presence.LastSeenAt.Value <= DateTimeOffset.UtcNow;

        private static Uri getMetadataUri(ApiEnvironment environment)
            => environment == ApiEnvironment.Production
                ? new Uri("https://focus.example/api/accounts/me/metadata")
                : new Uri("https://focus-staging.example/api/accounts/me/metadata");

        private sealed class UserMetadata
        {
            [JsonProperty("platform_presence")]
            public List<PlatformPresence> PlatformPresence { get; set; }
        }

        private sealed class PlatformPresence
        {
            [JsonProperty("platform")]
            public string Platform { get; set; }

            [JsonProperty("last_seen_at")]
            public DateTimeOffset? LastSeenAt { get; set; }
        }
    }
}
