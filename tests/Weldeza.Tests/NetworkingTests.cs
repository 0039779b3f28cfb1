using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking;
using Weldeza.Networking.Exceptions;
using Weldeza.Networking.Network;
using Weldeza.Networking.NewsApi;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Sync;
using WeldezaApi;
using Xunit;

namespace Weldeza.Tests
{
    /// <summary>
    /// The stand-in for the web API, started once per test run on a free loopback port;
    /// WELDEZA_API_URL points every Networking client made afterwards at it.
    /// </summary>
    public static class WeldezaApiStandIn
    {
        /// <summary>
        /// Both addresses go to the server as its user list. WorkspaceUsersListTheTeam expects
        /// exactly these two in the Owner's default workspace, and the calendar integration is
        /// registered to Owner.
        /// </summary>
        public const string Owner = "owner@example.com";
        public const string Teammate = "teammate@example.com";

        /// <summary>
        /// Lazy&lt;T&gt; defaults to ExecutionAndPublication, so tests running in parallel still
        /// start one server for the whole run.
        /// </summary>
        private static readonly Lazy<Uri> root = new Lazy<Uri>(start);

        public static Uri Root => root.Value;

        /// <summary>
        /// The calendar also holds a standup at 10:00 UTC two, three and four days back.
        /// </summary>
        public static DateTimeOffset StandupDaysAgo(int days) => new DateTimeOffset(DateTime.UtcNow.Date.AddDays(-days).AddHours(10), TimeSpan.Zero);

        private static Uri start()
        {
            var news = Path.GetTempFileName();
            // Pomodoro's min_version 2.0.0 and its start are what NewsAreFetchedWithWhomTheyAreFor
            // checks: 1.9 is refused, 2.1 is accepted, and a timestamp before the start is
            // refused.
            File.WriteAllText(news, new JArray(
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Pomodoro", ["url"] = "https://news.example/pomodoro", ["channels"] = new JArray("stable"), ["min_version"] = "2.0.0", ["start"] = "2026-01-01T00:00:00Z" },
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Calendar", ["url"] = "https://news.example/calendar", ["channels"] = new JArray("stable"), ["start"] = "2020-01-01T00:00:00Z" },
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Beta features", ["url"] = "https://news.example/beta", ["channels"] = new JArray("beta") },
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Old version", ["url"] = "https://news.example/old", ["max_version"] = "0.9.0" },
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Upcoming", ["url"] = "https://news.example/upcoming", ["start"] = "2100-01-01T00:00:00Z" },
                new JObject { ["id"] = Guid.NewGuid(), ["title"] = "Goals", ["url"] = "https://news.example/goals", ["min_version"] = "0.5.0", ["max_version"] = "1.5.0", ["start"] = "2021-01-01T00:00:00Z", ["end"] = "2100-01-01T00:00:00Z" }).ToString());
            var calendar = Path.GetTempFileName();
            // 150 meetings one hour apart from now span about 6.25 days, all inside the -1..+30
            // day window the paging test asks for. The standups, 2 to 4 days back, fall outside
            // it, so exactly 150 titles come back. Ids 100–249 and 902–904 never overlap.
            File.WriteAllText(calendar, new JObject
            {
                ["integrations"] = new JArray(new JObject { ["id"] = 1, ["email"] = Owner, ["provider"] = "google" }),
                ["calendars"] = new JArray(new JObject { ["id"] = 10, ["name"] = "Work", ["selected"] = true, ["integration_id"] = 1 }),
                ["events"] = new JArray(Enumerable.Range(0, 150).Select(i => new JObject
                {
                    ["id"] = 100 + i, ["calendar_id"] = 10, ["title"] = $"Meeting {i}",
                    ["start_time"] = DateTimeOffset.UtcNow.AddHours(i).ToString("o"), ["end_time"] = DateTimeOffset.UtcNow.AddHours(i).AddMinutes(30).ToString("o")
                }).Concat(Enumerable.Range(2, 3).Select(daysAgo => new JObject
                {
                    ["id"] = 900 + daysAgo, ["calendar_id"] = 10, ["title"] = "Standup",
                    ["start_time"] = StandupDaysAgo(daysAgo).ToString("o"), ["end_time"] = StandupDaysAgo(daysAgo).AddMinutes(30).ToString("o")
                })).ToArray())
            }.ToString());

            // Port 0 lets the system choose a free port. The URL read back from Urls is the one
            // actually bound.
            var app = WeldezaApiServer.StartAsync("http://127.0.0.1:0", "--users", $"{Owner},{Teammate}", "--news", news, "--calendar", calendar)
                .GetAwaiter().GetResult();
            var url = app.Urls.First();
            // This must be set before any client is built, which is why configuration() touches
            // Root first.
            Environment.SetEnvironmentVariable("WELDEZA_API_URL", url);
            // Once, before any installation opens its storage, since the tests read the files where it keeps them.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("weldeza-core-tests").FullName);
            // The trailing slash makes relative URIs such as "webapp/calendar_settings" resolve
            // under the root instead of replacing its last segment.
            return new Uri(url.TrimEnd('/') + "/");
        }
    }

    public class NetworkingTests
    {
        /// <summary>
        /// One client serves both the API clients and the raw requests the tests make themselves.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private static readonly UserAgent userAgent = new UserAgent("WeldezaTests", "1.0");

        private sealed class HttpClientValue : RelayObservableValue<HttpClient>
        {
            public HttpClientValue() : base(Observable.Return(http))
            {
            }
        }

        private sealed class ProxySettingsValue(ProxySettings settings) : RelayObservableValue<ProxySettings>(Observable.Return(settings));

        private static ApiConfiguration configuration(Credentials credentials)
        {
            // Reading Root starts the server and sets WELDEZA_API_URL before the configuration
            // exists.
            _ = WeldezaApiStandIn.Root;
            return new ApiConfiguration(ApiEnvironment.Production, credentials, userAgent);
        }

        private static IWeldezaApi api(string accessToken)
            => WeldezaApiFactory.With(configuration(Credentials.WithAccessToken(() => accessToken)), new HttpClientValue());

        /// <summary>
        /// A property, so every read builds a new unauthenticated client. signIn keeps one in a
        /// local so state, verifier and login all come from the same instance.
        /// </summary>
        private static Networking.ApiClients.IAccountsApi accounts
            => UnauthenticatedWeldezaApiFactory.With(configuration(Credentials.None), new HttpClientValue()).Accounts;

        /// <summary>
        /// A fresh address per test gives each test its own account and data.
        /// </summary>
        private static string newEmail() => $"{Guid.NewGuid():N}@example.com";

        /// <summary>
        /// The browser step: opening the login page signs in the user named by login_hint and
        /// redirects to the app with a code.
        /// </summary>
        private static async Task<string> codeFromBrowser(Uri loginUri, string email, string expectedState)
        {
            // Redirects are off so the 302 and its Location query can be read. Following them
            // would leave for the app's redirect URI.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The login URI already carries a query, hence the "&".
            var response = await browser.GetAsync($"{loginUri.AbsoluteUri}&login_hint={Uri.EscapeDataString(email)}");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var query = System.Web.HttpUtility.ParseQueryString(response.Headers.Location.Query);
            // The state must come back unchanged from the one sent.
            Assert.Equal(expectedState, query["state"]);
            return query["code"];
        }

        private static async Task<(INetworkingOAuthToken Token, IWeldezaApi Api)> signIn(string email)
        {
            var accountsApi = accounts;
            var state = accountsApi.GetState();
            var verifier = accountsApi.GetCodeVerifier();
            var redirect = accountsApi.GetSuccessRedirectUri("weldeza-test");
            var login = accountsApi.GetLoginUri(state, accountsApi.GetCodeChallenge(verifier), redirect, email: true);
            // The token request needs the same verifier whose challenge went into the login URI.
            var token = await accountsApi.GetAccessToken(await codeFromBrowser(login, email, state), verifier, redirect);
            return (token, api(token.AccessToken));
        }

        private static Workspace workspace(long id, long? serverId)
            => new Workspace(id, serverId, DateTimeOffset.UtcNow, "Acme", null, false, false, false, false, false, false, false, null, SyncStatus.SyncNeeded, null, false, false);

        private static Project project(long id, Workspace workspace, string name, long? serverId = null)
            => new Project(id, serverId, DateTimeOffset.UtcNow, name, false, true, false, null, "#06aaf5", workspace.Id, workspace, null, null,
                new List<long>(), false, null, SyncStatus.SyncNeeded, null, new HashSet<ProjectPermission>());

        private static TimeEntry timeEntry(long id, long? serverId, Workspace workspace, Project project)
            => new TimeEntry(id, serverId, DateTimeOffset.UtcNow, "Design", new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero), 3600, false,
                workspace.Id, workspace, project?.Id, project, null, null, 0, ImmutableList<long>.Empty, ImmutableList<Tag>.Empty,
                Array.Empty<UserAccount>(), false, false, null, SyncStatus.SyncNeeded, null);

        private static T payload<T>(IEntityActionResult<T> action) => Assert.IsType<SuccessPayloadResult<T>>(action.Result).Payload;

        [Fact]
        public async Task BrowserSignInWithPkceYieldsATokenForTheUser()
        {
            var email = newEmail();

            var (token, signedIn) = await signIn(email);

            Assert.False(string.IsNullOrEmpty(token.RefreshToken));
            var user = await signedIn.User.Get();
            Assert.Equal(email, user.Email.ToString());
            Assert.NotNull(user.DefaultWorkspaceId);
        }

        [Fact]
        public async Task TokenExchangeFailsWithAnotherVerifier()
        {
            var accountsApi = accounts;
            var state = accountsApi.GetState();
            var redirect = accountsApi.GetSuccessRedirectUri("weldeza-test");
            var login = accountsApi.GetLoginUri(state, accountsApi.GetCodeChallenge(accountsApi.GetCodeVerifier()), redirect);
            var code = await codeFromBrowser(login, newEmail(), state);

            // A second GetCodeVerifier call gives a verifier that does not match the challenge,
            // and the exchange is refused.
            await Assert.ThrowsAsync<BadRequestException>(() => accountsApi.GetAccessToken(code, accountsApi.GetCodeVerifier(), redirect));
        }

        [Fact]
        public async Task RefreshRotatesTheTokens()
        {
            var (token, _) = await signIn(newEmail());
            var refreshUri = accounts.GetRefreshTokenUri(token.RefreshToken);

            // The refresh is posted straight to the URI with no body. The response JSON holds the
            // new access_token.
            var refreshed = JObject.Parse(await (await http.PostAsync(refreshUri, null)).EnsureSuccessStatusCode().Content.ReadAsStringAsync());

            Assert.NotNull(await api((string)refreshed["access_token"]).User.Get());
            // Refreshing invalidates the old access token, and the refresh token works only once:
            // a second post gets 400.
            await Assert.ThrowsAsync<UnauthorizedException>(() => api(token.AccessToken).User.Get());
            Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsync(refreshUri, null)).StatusCode);
        }

        [Fact]
        public async Task PushedEntitiesGetServerIdsAndArePulledBack()
        {
            var (_, signedIn) = await signIn(newEmail());
            var newWorkspace = workspace(1, null);
            var newProject = project(2, newWorkspace, "Website");
            var builder = new PushRequestBuilder(userAgent.ToString());
            builder.CreateWorkspaces(ImmutableList.Create(newWorkspace));
            builder.CreateProjects(ImmutableList.Create(newProject));
            builder.CreateTimeEntries(ImmutableList.Create(timeEntry(3, null, newWorkspace, newProject)));
            var requestId = Guid.NewGuid();

            var response = await signedIn.SyncApi.Push(requestId, builder.Build());

            // The create result carries back the local id 3 that was sent, so the client can match
            // it to its row.
            Assert.Equal(3, Assert.IsType<CreateActionResult<INetworkingTimeEntry>>(Assert.Single(response.TimeEntries)).Id);
            var pushedWorkspace = payload(Assert.Single(response.Workspaces));
            var pushedProject = payload(Assert.Single(response.Projects));
            var pushedTimeEntry = payload(Assert.Single(response.TimeEntries));
            // The project named local workspace 1 and the entry named local project 2. The server
            // resolved both to the server ids it assigned in the same push.
            Assert.Equal(pushedWorkspace.Id, pushedProject.WorkspaceId);
            Assert.Equal(pushedProject.Id, pushedTimeEntry.ProjectId);

            var pull = await signedIn.SyncApi.Pull();
            Assert.Contains(pull.Workspaces, w => w.Id == pushedWorkspace.Id && w.Name == "Acme");
            Assert.Contains(pull.Projects, p => p.Id == pushedProject.Id && p.Name == "Website");
            Assert.Contains(pull.TimeEntries, t => t.Id == pushedTimeEntry.Id && t.ProjectId == pushedProject.Id && t.Duration == 3600 && t.Description == "Design");
            // Pulling from 60 seconds past ServerTime returns nothing, because no change happened
            // after the first pull.
            Assert.True((await signedIn.SyncApi.Pull(pull.ServerTime + 60)).IsEmpty);

            // Asking again with the same request id returns that push's results.
            var outstanding = await signedIn.SyncApi.OutstandingPush(requestId);
            Assert.Equal(pushedTimeEntry.Id, payload(Assert.Single(outstanding.TimeEntries)).Id);
        }

        [Fact]
        public async Task AnUpdateOfAnEntityTheServerLacksFailsAloneAndAnUnknownPushIsNotFound()
        {
            var (_, signedIn) = await signIn(newEmail());
            var defaultWorkspace = workspace(1, (await signedIn.User.Get()).DefaultWorkspaceId);
            var builder = new PushRequestBuilder(userAgent.ToString());
            // The server knows no entry with server id 987654321, so this update fails with 404.
            // The project create in the same push must still succeed.
            builder.UpdateTimeEntries(ImmutableList.Create(timeEntry(5, 987654321, defaultWorkspace, null)));
            builder.CreateProjects(ImmutableList.Create(project(6, defaultWorkspace, "Kept")));

            var response = await signedIn.SyncApi.Push(Guid.NewGuid(), builder.Build());

            var failed = Assert.IsType<ErrorResult<INetworkingTimeEntry>>(Assert.IsType<UpdateActionResult<INetworkingTimeEntry>>(Assert.Single(response.TimeEntries)).Result);
            Assert.Equal(404, (int)failed.ErrorMessage.Code);
            Assert.Equal("Kept", payload(Assert.Single(response.Projects)).Name);
            // A request id that was never pushed raises NotFoundException.
            await Assert.ThrowsAsync<NotFoundException>(() => signedIn.SyncApi.OutstandingPush(Guid.NewGuid()));
        }

        [Fact]
        public async Task AnotherClientReceivesAChangeOverTheWebsocketAndCompletesItFromTheLocalEntity()
        {
            var email = newEmail();
            var (_, first) = await signIn(email);
            // Two sign-ins with one email give two clients of the same user, and the second one
            // listens on the websocket.
            var (_, second) = await signIn(email);
            var defaultWorkspace = workspace(1, (await first.User.Get()).DefaultWorkspaceId);
            var create = new PushRequestBuilder(userAgent.ToString());
            create.CreateProjects(ImmutableList.Create(project(2, defaultWorkspace, "Website")));
            var serverId = payload(Assert.Single((await first.SyncApi.Push(Guid.NewGuid(), create.Build())).Projects)).Id;
            var renamed = project(2, defaultWorkspace, "Renamed", serverId);
            // Only the name is marked as changed, so the update carries the new name and not the
            // color.
            renamed.NameSyncStatus = PropertySyncStatus.SyncNeeded;
            var received = new TaskCompletionSource<ResponseBuilder>();
            using var subscription = second.WebSocketApi.ObserveMessagesReceived()
                .Where(message => message.Projects.Any(p => p.Id == serverId))
                .Subscribe(message => received.TrySetResult(message));

            // The socket connects in the background; a change made before that is not sent to it.
            for (var attempt = 0; attempt < 20 && !received.Task.IsCompleted; attempt++)
            {
                var update = new PushRequestBuilder(userAgent.ToString());
                update.UpdateProjects(ImmutableList.Create(renamed));
                await first.SyncApi.Push(Guid.NewGuid(), update.Build());
                // At most 20 pushes, 500 ms apart, so roughly 10 seconds.
                await Task.WhenAny(received.Task, Task.Delay(500));
            }

            var message = await received.Task;
            // The socket message carries only the changed fields, so Color stays empty until it is
            // filled in from the local project.
            Assert.Null(Assert.Single(message.Projects).Color);
            // The local copy still has the old name. The received "Renamed" wins, while color and
            // workspace come from the local entity.
            message.SetMissingPropertiesForProjects(ImmutableList.Create(project(2, defaultWorkspace, "Website", serverId)));
            var pulled = Assert.Single(message.Build().Projects);
            Assert.Equal(("Renamed", "#06aaf5", defaultWorkspace.ServerId), (pulled.Name, pulled.Color, pulled.WorkspaceId));
            await second.WebSocketApi.Disconnect();
        }

        [Fact]
        public async Task TheWebsocketGoesThroughTheCustomProxy()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // The listener only accepts and never answers. Reading the first line the client sends
            // is enough to see where it asked to go.
            var settings = new ProxySettings(ProxyMethod.CustomProxy, new ProxyCredentials("127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port, "", ""), false);
            var api = WeldezaApiFactory.With(configuration(Credentials.None), new HttpClientValue(),
                new ProxySettingsValue(settings));

            // Subscribing is what makes the websocket connect, and that first contact goes through
            // the proxy.
            using var subscription = api.WebSocketApi.ObserveMessagesReceived().Subscribe(_ => { });
            // The wait is bounded so the test fails instead of hanging when the proxy is bypassed.
            using var connection = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var request = await new StreamReader(connection.GetStream()).ReadLineAsync();

            // The proxied request must name the server's host and port.
            Assert.Contains(WeldezaApiStandIn.Root.Authority, request);
            await api.WebSocketApi.Disconnect();
            proxy.Stop();
        }

        [Fact]
        public async Task ARevokedTokenRaisesUnauthorized()
        {
            var (_, signedIn) = await signIn(newEmail());

            // Logging out revokes the token on the server, so the same client's next call is
            // rejected.
            await signedIn.User.Logout();

            await Assert.ThrowsAsync<UnauthorizedException>(() => signedIn.SyncApi.Pull());
        }

        [Fact]
        public async Task TheApiReportsItsServiceLevel()
        {
            var (_, signedIn) = await signIn(newEmail());
            var provider = Assert.IsAssignableFrom<IApiServiceLevelProvider>(signedIn);
            // FirstAsync subscribes here, before the update is requested, so the value the update
            // produces is not missed.
            var level = provider.ApiServiceLevel.FirstAsync().ToTask();

            await provider.RequestServiceLevelUpdate();

            Assert.Equal(ServiceLevel.Normal, await level);
        }

        [Fact]
        public async Task WorkspaceUsersListTheTeam()
        {
            var (_, signedIn) = await signIn(WeldezaApiStandIn.Owner);
            var workspaceId = (await signedIn.User.Get()).DefaultWorkspaceId.Value;

            var users = await signedIn.Workspaces.GetActiveUsersInWorkspace(workspaceId);

            // Ordered because the server's order is not part of the check. "owner" sorts before
            // "teammate".
            Assert.Equal(new[] { WeldezaApiStandIn.Owner, WeldezaApiStandIn.Teammate }, users.Select(u => u.Email).OrderBy(e => e));
        }

        [Fact]
        public async Task CalendarEventsArePagedUntilTheTokenRunsOut()
        {
            var (_, signedIn) = await signIn(newEmail());
            var calendars = signedIn.ExternalCalendars;
            var integration = Assert.Single(await calendars.GetIntegrations());
            // The server's calendar data holds one calendar.
            Assert.Equal(1, (await calendars.UpdateCalendars(integration.Id)).FetchedCalendars);

            var events = new List<string>();
            // A null token asks for the first page. The loop ends when the server returns a null,
            // empty or blank token.
            string token = null;
            do
            {
                var page = await calendars.GetEvents(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), token);
                events.AddRange(page.Events.Select(e => e.Title));
                token = page.NextPageToken;
            } while (!string.IsNullOrWhiteSpace(token));

            // Distinct keeps a page repeated across calls from inflating the count. Titles
            // "Meeting 0" to "Meeting 149" make exactly 150.
            Assert.Equal(150, events.Distinct().Count());
        }

        [Fact]
        public async Task WebAppLinksSignInOnce()
        {
            var (_, signedIn) = await signIn(newEmail());

            var link = await signedIn.WebApp.GetUrl(WebAppDestination.CalendarSettings);

            // The link opens the calendar settings page under the server root and carries its own
            // sign-in.
            Assert.StartsWith(new Uri(WeldezaApiStandIn.Root, "webapp/calendar_settings").AbsoluteUri, link);
            Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(link)).StatusCode);
            // The sign-in in the link works once: the first GET is 200, a repeat is 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync(link)).StatusCode);
        }

        [Fact]
        public async Task FeedbackAndTimelineAreTaken()
        {
            var email = newEmail();
            var (_, signedIn) = await signIn(email);
            var attachment = Path.GetTempFileName();
            await File.WriteAllTextAsync(attachment, "log");
            var feedback = new UserFeedback("Bug", "It broke", DateTimeOffset.UtcNow).WithFiles(new[] { attachment }).WithValue("mode", "Installed");
            var now = DateTimeOffset.UtcNow;

            Assert.True(await signedIn.Feedback.Send(Email.From(email), feedback));
            Assert.True(await signedIn.TimelineActivity.Post(new[] { new TimelineEvent(now.AddMinutes(-5), now, "editor.exe", "Notes", false) }));
            // This removes the activity posted above from the user's record.
            await signedIn.TimelineActivity.DeleteAll();
        }

        [Fact]
        public async Task AnalyticsRejectsABatchWithAnUnnamedEvent()
        {
            var (_, signedIn) = await signIn(newEmail());
            var named = new PostHogEvent(1, "app_started", DateTimeOffset.UtcNow, new Dictionary<string, string> { ["os"] = "test" });

            await signedIn.PostHog.CaptureEvents(new[] { named });
            // One unnamed event makes the whole batch fail, even though the named event alone is
            // accepted.
            await Assert.ThrowsAsync<PostHogApiBadRequestException>(() => signedIn.PostHog.CaptureEvents(new[] { named, new PostHogEvent(1, "", DateTimeOffset.UtcNow, null) }));
        }

        [Fact]
        public async Task NewsAreFetchedWithWhomTheyAreFor()
        {
            // INewsApi is built from the environment alone, not through configuration(), so the
            // server has to be started here.
            _ = WeldezaApiStandIn.Root;

            var item = Assert.Single(await INewsApi.Create(ApiEnvironment.Production).FetchNews(), news => news.Title == "Pomodoro");

            Assert.True(item.IsActiveForChannel(ReleaseChannel.Stable));
            Assert.False(item.IsActiveForVersion(new Version(1, 9)));
            Assert.True(item.IsActiveForVersion(new Version(2, 1)));
            Assert.False(item.IsActiveAtTimestamp(new DateTimeOffset(2025, 12, 31, 0, 0, 0, TimeSpan.Zero)));
        }
    }
}
