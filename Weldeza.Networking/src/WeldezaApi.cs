using System;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Networking
{
    /// <summary>
    /// Owns one ApiClient that every REST sub-API shares, and republishes the service levels it
    /// reports.
    /// </summary>
    internal sealed class WeldezaApi : IWeldezaApi, IApiServiceLevelProvider
    {
        private readonly ApiClient client;
        /// <summary>
        /// Subscribers see only levels published after they subscribe; nothing is replayed.
        /// </summary>
        private readonly Subject<ServiceLevel> serviceLevels = new Subject<ServiceLevel>();
        /// <summary>
        /// Starts at Normal, so a reported Normal is not published until some other level has been
        /// seen.
        /// </summary>
        private ServiceLevel lastServiceLevel = ServiceLevel.Normal;

        public ISyncApi SyncApi { get; }
        public IWebSocketApi WebSocketApi { get; }
        public IWebAppApi WebApp { get; }
        public IPostHogApi PostHog { get; }
        public IUserApi User { get; }
        public ITimelineActivityApi TimelineActivity { get; }
        public IWorkspacesApi Workspaces { get; }
        public IFeedbackApi Feedback { get; }
        public IExternalCalendarsApi ExternalCalendars { get; }

        /// <summary>
        /// AsObservable hides the subject, so consumers cannot push levels themselves.
        /// </summary>
        public IObservable<ServiceLevel> ApiServiceLevel => serviceLevels.AsObservable();

        public WeldezaApi(ApiConfiguration configuration, IObservableValue<HttpClient> httpClient, IObservableValue<ProxySettings> proxySettings)
        {
            // Passing serviceLevelReported lets ordinary responses report the level they carry.
            client = new ApiClient(configuration, httpClient, serviceLevelReported);
            SyncApi = new SyncApi(client);
            // The websocket takes the configuration and proxy settings directly and does not go
            // through the shared client.
            WebSocketApi = new WebSocketApi(configuration, proxySettings);
            WebApp = new WebAppApi(client);
            PostHog = new PostHogApi(client);
            User = new UserApi(client);
            TimelineActivity = new TimelineActivityApi(client);
            Workspaces = new WorkspacesApi(client);
            Feedback = new FeedbackApi(client);
            ExternalCalendars = new ExternalCalendarsApi(client);
        }

        /// <summary>
        /// Publishes the fetched level even when it equals the last one, unlike levels reported
        /// with ordinary responses.
        /// </summary>
        public async Task RequestServiceLevelUpdate()
        {
            // A null response gives a null level; TryParse then fails and nothing is published.
            // Parsing ignores case, so "normal" matches Normal.
            var level = (string)(await client.Send(HttpMethod.Get, "api/v9/service_level"))?["level"];
            if (Enum.TryParse<ServiceLevel>(level, true, out var serviceLevel))
                publish(serviceLevel);
        }

        /// <summary>
        /// Levels that come with ordinary responses are published only when they change.
        /// </summary>
        private void serviceLevelReported(ServiceLevel serviceLevel)
        {
            if (serviceLevel != lastServiceLevel)
                publish(serviceLevel);
        }

        /// <summary>
        /// The last level is stored before OnNext, so a level reported from inside a subscriber is
        /// compared with the new value.
        /// </summary>
        private void publish(ServiceLevel serviceLevel)
        {
            lastServiceLevel = serviceLevel;
            serviceLevels.OnNext(serviceLevel);
        }
    }

    public static class WeldezaApiFactory
    {
        /// <summary>
        /// The API for the configuration's credentials; requests go through the provider's current
        /// HttpClient, and the websocket through the current proxy settings when they are given.
        /// </summary>
        public static IWeldezaApi With(ApiConfiguration configuration, IObservableValue<HttpClient> httpClientProvider,
            IObservableValue<ProxySettings> proxySettings = null)
            => new WeldezaApi(configuration, httpClientProvider, proxySettings);
    }

    public static class UnauthenticatedWeldezaApiFactory
    {
        /// <summary>
        /// This client gets no service-level callback, and only the accounts API is exposed.
        /// </summary>
        public static IUnauthenticatedWeldezaApiProvider With(ApiConfiguration configuration, IObservableValue<HttpClient> httpClientProvider)
            => new UnauthenticatedWeldezaApi(new AccountsApi(new ApiClient(configuration, httpClientProvider)));

        private sealed class UnauthenticatedWeldezaApi(IAccountsApi accounts) : IUnauthenticatedWeldezaApiProvider
        {
            public IAccountsApi Accounts { get; } = accounts;
        }
    }
}
