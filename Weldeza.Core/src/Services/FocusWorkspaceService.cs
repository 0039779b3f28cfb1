/*
 * Asks the accounts service for the signed-in user's organizations and reports whether any of
 * their workspaces lists the focus product. The endpoint is chosen from the API environment. A
 * private HttpClient with a five-second timeout and an optional injected handler sends a bearer
 * GET with the saved access token. The JSON is read into the nested private Organization and
 * Workspace classes, flattened and scanned. The result is a nullable bool: true or false only when
 * a list of organizations was read, and null on every failure, so callers can tell "no workspace"
 * from "could not find out".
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
    public class FocusWorkspaceService : IFocusWorkspaceService
    {
        private const string focusProduct = "focus";

        private static readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(5);

        private readonly IUserAccessManager userAccessManager;
        private readonly HttpClient httpClient;
        private readonly Uri organizationsUri;
        private readonly ILog log;

        public FocusWorkspaceService(
            IUserAccessManager userAccessManager,
            ApiEnvironment apiEnvironment,
            ILog log,
            HttpMessageHandler httpMessageHandler = null)
        {
            this.userAccessManager = userAccessManager;
            this.log = log;

            httpClient = httpMessageHandler == null ? new HttpClient() : new HttpClient(httpMessageHandler);
            httpClient.Timeout = requestTimeout;

            organizationsUri = getOrganizationsUri(apiEnvironment);
        }

        /// <summary>
        /// The result has three states. It is null when the token is missing, the status is not a
        /// success, the body deserializes to null or an exception is thrown, including a timeout.
        /// Otherwise it is the bool from the workspace scan.
        /// </summary>
        public async Task<bool?> HasFocusWorkspace()
        {
            try
            {
                var accessToken = userAccessManager.GetSavedAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    log.Warning("Focus workspace check skipped: no OAuth access token available.");
                    return null;
                }

                using var request = new HttpRequestMessage(HttpMethod.Get, organizationsUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    log.Warning($"Focus workspace check failed: HTTP {(int)response.StatusCode}.");
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var organizations = JsonConvert.DeserializeObject<List<Organization>>(json);

                // A body of the JSON literal null gives a null list. Treating that as unknown
                // keeps it distinct from an empty array, which yields false.
                if (organizations == null)
                {
                    log.Warning("Focus workspace check failed: the response could not be read.");
                    return null;
                }

                // Flattens workspaces across all organizations and substitutes an empty list for
                // an organization without a workspaces field. Example: two organizations, one with
                // no workspaces and one whose workspace lists ["focus"], gives true.
                return organizations
                    .SelectMany(organization => organization.Workspaces ?? new List<Workspace>())
                    .Any(hasFocusProduct);
            }
            catch (Exception exception)
            {
                log.Warning("Focus workspace check failed: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive on "focus". A workspace with no product list counts
        /// as not having it.
        /// </summary>
        private static bool hasFocusProduct(Workspace workspace)
            => workspace.WeldezaProducts?.Contains(focusProduct) ?? false;

        private static Uri getOrganizationsUri(ApiEnvironment environment)
            => environment == ApiEnvironment.Production
                ? new Uri("https://accounts.example/org/api/organizations/me")
                : new Uri("https://accounts-staging.example/org/api/organizations/me");

        private sealed class Organization
        {
            [JsonProperty("workspaces")]
            public List<Workspace> Workspaces { get; set; }
        }

        private sealed class Workspace
        {
            [JsonProperty("weldeza_products")]
            public List<string> WeldezaProducts { get; set; }
        }
    }
}
