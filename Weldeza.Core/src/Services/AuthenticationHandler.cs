/*
 * Wraps outgoing HTTP requests and recovers from 401 Unauthorized or 403 Forbidden responses by
 * sending the request again with a newer bearer token. A semaphore lets only one request at a time
 * do this recovery. A request that had to wait first tries any token saved in the meantime by
 * another request. Only after that does it call the refresh endpoint, save the new token through
 * the user access manager, and retry. Refresh failures are tracked in analytics, and the caller
 * then gets the original response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Polly;
using Polly.Extensions.Http;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Login;
using Weldeza.Networking;
using Weldeza.Networking.Extensions;
using Weldeza.Networking.Models;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Services
{
    internal class AuthenticationHandler : DelegatingHandler
    {
        private readonly IUserAccessManager userAccessManager;
        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// One permit means only one request at a time checks or refreshes the token.
        /// </summary>
        private readonly SemaphoreSlim refreshTokenSemaphore = new SemaphoreSlim(1, 1);
        private readonly JsonSerializerSettings serializerSettings;
        private readonly IAsyncPolicy<HttpResponseMessage> retryPolicy;

        public AuthenticationHandler(IUserAccessManager userAccessManager, IAnalyticsService analyticsService,
            HttpClientHandler httpClientHandler) : base(httpClientHandler)
        {
            this.userAccessManager = userAccessManager;
            this.analyticsService = analyticsService;

            // Snake case maps refresh-response fields such as access_token onto the OAuthToken
            // properties.
            serializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                }
            };

            // The refresh call is retried on transient errors (5xx, 408 or HttpRequestException)
            // up to three times, one second apart, so it makes at most four attempts.
            retryPolicy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(1));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                return await handleUnauthorizedResponse(request, response, cancellationToken);
            }

            return response;
        }

        private async Task<HttpResponseMessage> handleUnauthorizedResponse(
            HttpRequestMessage request,
            HttpResponseMessage response,
            CancellationToken cancellationToken)
        {
            // The wait happens before the try block, so a cancelled wait throws without releasing
            // a permit it never took.
            await refreshTokenSemaphore.WaitAsync(cancellationToken);
            try
            {
                string newAccessToken = userAccessManager.GetSavedAccessToken();

                // If another request refreshed while this one waited, the saved token differs from
                // the one this request carried, and a retry with it can succeed without another
                // refresh call.
                if (isTokenRefreshed(request, newAccessToken))
                {
                    var retryResponse = await sendAuthorizedRequestAsync(request, newAccessToken, cancellationToken);
                    if (retryResponse.StatusCode != HttpStatusCode.Unauthorized &&
                        retryResponse.StatusCode != HttpStatusCode.Forbidden)
                    {
                        return retryResponse;
                    }
                }

                // Reached when no newer token was saved or when the retry with that token was
                // still rejected.
                return await refreshAccessTokenAndSendRequestAgain(request, response, cancellationToken);
            }
            finally
            {
                refreshTokenSemaphore.Release();
            }
        }

        private bool isTokenRefreshed(HttpRequestMessage request, string newAccessToken)
        {
            if (string.IsNullOrWhiteSpace(newAccessToken))
                return false;

            var currentAccessToken = request.Headers.Authorization?.Parameter;

            // A request sent without a bearer token counts as not refreshed, so it goes straight
            // to the refresh endpoint.
            return !string.IsNullOrWhiteSpace(currentAccessToken) && currentAccessToken != newAccessToken;
        }

        private async Task<HttpResponseMessage> refreshAccessTokenAndSendRequestAgain(
            HttpRequestMessage request,
            HttpResponseMessage response,
            CancellationToken cancellationToken,
            int retryCount = 0)
        {
            Uri refreshTokenUri = userAccessManager.GetRefreshTokenUri();
            if (refreshTokenUri is null)
            {
                analyticsService.Track(new RefreshTokenMissingEvent(getRequestEndpoint(response)));
                // Without a refresh URI there is no way to recover, so the caller gets the
                // original 401/403.
                return response;
            }

            var oAuthToken = await sendRefreshTokenRequest(response, refreshTokenUri, cancellationToken);
            if (oAuthToken is null)
            {
                return response;
            }

            // The token is saved before the retry, so requests waiting on the semaphore find it in
            // isTokenRefreshed.
            await userAccessManager.RefreshToken(oAuthToken);
            analyticsService.Track<AccessTokenRefreshedEvent>();

            var retryResponse = await sendAuthorizedRequestAsync(request, oAuthToken.AccessToken, cancellationToken);
            if (retryResponse.StatusCode != HttpStatusCode.Unauthorized &&
                retryResponse.StatusCode != HttpStatusCode.Forbidden)
            {
                return retryResponse;
            }

            // Limits refreshing to two rounds: if round 0 is still rejected it recurses with 1,
            // and if round 1 is still rejected that rejected response is returned.
            if (retryCount >= 1)
            {
                return retryResponse;
            }

            return await refreshAccessTokenAndSendRequestAgain(request, response, cancellationToken, retryCount + 1);
        }

        private async Task<OAuthToken> sendRefreshTokenRequest(
            HttpResponseMessage originalResponse,
            Uri refreshTokenUri,
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, refreshTokenUri);

            // base.SendAsync goes straight to the inner handler, so a rejected refresh call never
            // re-enters this handler's recovery.
            var response = await retryPolicy.ExecuteAsync(() => base.SendAsync(request, cancellationToken));
            if (!response.IsSuccessStatusCode)
            {
                analyticsService.Track(new RefreshTokenInvalidResponseEvent(getRequestEndpoint(originalResponse), response.StatusCode));
                return null;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            return JsonConvert.DeserializeObject<OAuthToken>(json, serializerSettings);
        }

        private Task<HttpResponseMessage> sendAuthorizedRequestAsync(
            HttpRequestMessage request,
            string accessToken,
            CancellationToken cancellationToken)
        {
            // Overwrites the Authorization header on the same request object, so any later round
            // compares against this token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return base.SendAsync(request, cancellationToken);
        }

        private static string getRequestEndpoint(HttpResponseMessage response)
            => $"{response.RequestMessage?.RequestUri?.AnonymizeUri()?.AbsoluteUri} : HTTP {response.StatusCode}" ?? "Unknown";
    }
}
