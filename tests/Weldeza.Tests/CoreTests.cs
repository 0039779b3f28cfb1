using System;
using System.Collections.Immutable;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Weldeza.Core;
using Weldeza.Core.Analytics;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Services.Logging;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Sync;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using Xunit;
using Notification = Weldeza.Core.Services.Notification;

namespace Weldeza.Tests
{
    /// <summary>
    /// The core jobs through the real InteractorFactory, wired as DependencyContainer wires it, on
    /// SQLite files and the stand-in Weldeza API started on loopback.
    /// </summary>
    public sealed class CoreTests : IClassFixture<CoreTests.StandIn>
    {
        private readonly StandIn standIn;

        public CoreTests(StandIn standIn) => this.standIn = standIn;

        [Fact]
        public async Task CreatedStoppedAndUpdatedEntryTravelsToAnotherInstallation()
        {
            // Both installations sign in with this email, so they share one account.
            var email = standIn.NewEmail();
            using var first = await Installation.SignedIn(standIn, email);
            using var second = await Installation.SignedIn(standIn, email);

            var workspaceId = (await first.Factory.Workspaces.GetDefault().Execute()).Id;
            var start = DateTimeOffset.UtcNow.AddMinutes(-30);
            var created = await first.Factory.TimeEntries
                .Create(CreateTimeEntryDto.From(workspaceId, "Write the report", start, false, null, null, null, null, null), TimeEntryStartOrigin.TimerPlayButton)
                .Execute();
            // The first sync pushes the new entry; the second installation's sync then pulls it.
            await first.Sync();

            await second.Sync();
            var pulled = await second.RunningEntry();
            Assert.Equal("Write the report", pulled?.Description);
            // Compared in whole seconds, so only sub-second differences are tolerated.
            Assert.Equal(start.ToUnixTimeSeconds(), pulled.Start.ToUnixTimeSeconds());

            await first.Factory.TimeEntries.StopRunningTimeEntry(TimeEntryStopOrigin.Manual).Execute();
            // Read back after stopping so the update carries the duration the stop produced.
            var stopped = (await first.Entries()).Single(entry => entry.Id == created.Id);
            await first.Factory.TimeEntries
                .Update(stopped.ToUpdateDto("Write the final report"), TimeEntryChangeOrigin.SingleTimeEntryEditor, TimeEntryChangeElement.Description, TimeEntryMode.Stopped)
                .Execute();
            await first.Sync();

            await second.Sync();
            Assert.Null(await second.RunningEntry());
            // Local ids are independent per installation, so the entry is matched by ServerId.
            var updated = (await second.Entries()).Single(entry => entry.ServerId == pulled.ServerId);
            Assert.Equal("Write the final report", updated.Description);
            // The duration set by the first installation must arrive unchanged.
            Assert.Equal(stopped.Duration, updated.Duration);
        }

        [Theory]
        [InlineData("entries.csv")]
        [InlineData("entries.json")]
        public async Task ExportedEntriesComeBackWhenTheFileIsImported(string fileName)
        {
            using var installation = await Installation.SignedIn(standIn, standIn.NewEmail());
            var workspaceId = (await installation.Factory.Workspaces.GetDefault().Execute()).Id;
            var day = DateTimeOffset.Now.Date.AddDays(-2);
            // The comma and the quotes in the second description exercise CSV quoting and JSON
            // escaping.
            foreach (var (description, hour, minutes) in new[] { ("Design", 9, 90L), ("Review, \"final\"", 13, 45L) })
                await installation.Factory.TimeEntries
                    .Create(CreateTimeEntryDto.From(workspaceId, description, new DateTimeOffset(day.AddHours(hour)), true, null, null, null, null, TimeSpan.FromMinutes(minutes)), TimeEntryStartOrigin.ManualModeAddButton)
                    .Execute();
            // Captured before deletion; Entries leaves out rows marked deleted.
            var exported = await installation.Entries();

            var path = Path.Combine(installation.Directory, fileName);
            var format = fileName.EndsWith(".csv") ? ExportImportFormat.Csv : ExportImportFormat.Json;
            // The range runs from the day before to the day after, so both entries, at 09:00 and
            // 13:00 two days ago, fall inside.
            var options = new ExportOptions(workspaceId, false, false, new DateRange(day.AddDays(-1), day.AddDays(1)), format);
            Assert.True((await installation.Factory.DataManagement.Export(path, options).Execute()).IsSuccess);

            await installation.Factory.TimeEntries
                .Delete(exported.Select(entry => entry.Id).ToArray(), TimeEntryDeleteOrigin.EditViewSingle)
                .Execute();
            // Empty even if deleted rows stay stored for sync, since Entries filters them out.
            Assert.Empty(await installation.Entries());

            Assert.True((await installation.Factory.DataManagement.Import(path, workspaceId).Execute()).IsSuccess);
            var imported = await installation.Entries();
            // Imported entries get new ids, so only content is compared. Both sides are ordered by
            // start because no order is guaranteed.
            Assert.Equal(
                exported.Select(entry => (entry.Description, entry.Start.ToUnixTimeSeconds(), entry.Duration, entry.IsBillable)).OrderBy(x => x.Item2),
                imported.Select(entry => (entry.Description, entry.Start.ToUnixTimeSeconds(), entry.Duration, entry.IsBillable)).OrderBy(x => x.Item2));
        }

        [Fact]
        public async Task FullSyncsAskedForTogetherAllEnd()
        {
            using var installation = await Installation.SignedIn(standIn, standIn.NewEmail());
            // Five overlapping full syncs. LastOrDefaultAsync lets each complete even without
            // emitting.
            var syncs = Enumerable.Range(0, 5)
                .Select(_ => installation.Factory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync().ToTask())
                .ToArray();
            // The timeout turns a hang into a failure after 30 seconds.
            await Task.WhenAll(syncs).WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task SigningInStoresTheUserAndSigningOutClearsTheLocalData()
        {
            var email = standIn.NewEmail();
            using var installation = await Installation.SignedIn(standIn, email);

            var user = await installation.Database.User.Get().Execute();
            Assert.Equal(email, user.Email.ToString());
            Assert.Equal(Core.Interactors.UserAccess.AccessLevel.LoggedIn, installation.Factory.User.GetAccessLevel().Execute());
            var workspaceId = (await installation.Factory.Workspaces.GetDefault().Execute()).Id;
            await installation.Factory.TimeEntries
                .Create(CreateTimeEntryDto.From(workspaceId, "Before logout", DateTimeOffset.UtcNow, false, null, null, null, null, null), TimeEntryStartOrigin.TimerPlayButton)
                .Execute();

            // Subscribed before logout so the event cannot be missed.
            var loggedOut = installation.AccessManager.UserLoggedOut.FirstAsync().ToTask();
            await installation.Factory.User.Logout(LogoutSource.Preferences, forceLogout: true).Execute();
            await loggedOut;

            Assert.Null(await installation.Database.User.Get().Execute());
            Assert.Empty(await installation.Database.TimeEntries.GetAllVisible().Execute());
            Assert.Null(installation.AccessManager.GetSavedAccessToken());
            // Asked of the factory the logout handler rebuilt.
            Assert.Equal(Core.Interactors.UserAccess.AccessLevel.NotLoggedIn, installation.Factory.User.GetAccessLevel().Execute());
        }

        [Fact]
        public async Task SigningInWithAnotherAccountOverStoredDataIsRefused()
        {
            using var installation = await Installation.SignedIn(standIn, standIn.NewEmail());
            var otherEmail = standIn.NewEmail();

            // A token for a different account while the first user's data is still stored.
            var result = await installation.AccessManager.Login(await installation.TokenFor(otherEmail));

            Assert.Equal(otherEmail, Assert.IsType<MismatchedUserLoginResult>(result).Email.ToString());
            // The stored user must still be the first account.
            Assert.NotEqual(otherEmail, (await installation.Database.User.Get().Execute()).Email.ToString());
        }

        /// <summary>
        /// The run's one stand-in API (WELDEZA_API_URL is process-wide, so the test classes share
        /// it); Networking reaches it through that variable.
        /// </summary>
        public sealed class StandIn : IAsyncLifetime
        {
            private int users;

            public string NewEmail() => $"user{System.Threading.Interlocked.Increment(ref users)}-{Guid.NewGuid():N}@example.com";

            public Task InitializeAsync()
            {
                _ = WeldezaApiStandIn.Root;
                return Task.CompletedTask;
            }

            public Task DisposeAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// One installation of the app: its own database file and the services DependencyContainer
        /// builds, with the platform services as plain stand-ins.
        /// </summary>
        private sealed class Installation : IDisposable
        {
            /// <summary>
            /// Redirects are not followed. The authorize response is read as it stands and the code
            /// is taken from its Location header. One client is shared by all installations.
            /// </summary>
            private static readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

            private readonly StandIn standIn;
            private readonly ISchedulerProvider schedulerProvider = new SchedulerProvider();
            private readonly IAnalyticsService analyticsService = new AnalyticsService();
            private readonly UserAgent userAgent = new UserAgent("WeldezaTests", "1.0.0");
            private readonly IUnauthenticatedWeldezaApiProvider unauthenticated;
            private IInteractorFactory factory;

            public string Directory { get; }
            public ILog Log { get; }
            public ITimeService TimeService { get; }
            /// <summary>
            /// One instance is shared by storage and the interactors, so storage change
            /// notifications reach them.
            /// </summary>
            public IDataChangeNotificationService Changes { get; } = new DataChangeNotificationService();
            public IDatabaseQueryFactory Database { get; }
            public IAppDataSource AppData { get; }
            public ILocalSettings LocalSettings { get; }
            public HttpClientProvider HttpClientProvider { get; }
            public UserAccessManager AccessManager { get; }
            public IInteractorFactory Factory => factory;

            private Installation(StandIn standIn)
            {
                this.standIn = standIn;
                // A fresh directory per installation. It holds the log, the database file and
                // names the load context.
                Directory = System.IO.Directory.CreateTempSubdirectory("weldeza-installation").FullName;
                Log = new Logger(Directory);
                TimeService = new TimeService(schedulerProvider.DefaultScheduler);
                (Database, AppData) = IsolatedStorage.Open(Directory, Changes, schedulerProvider.BackgroundScheduler, TimeService, analyticsService, Log);
                LocalSettings = new LocalSettings(AppData);

                var installationId = Guid.NewGuid().ToString();
                var platformInfo = new PlatformInfo();
                // Null until the ApiFactory exists. The access manager needs it before
                // HttpClientProvider and ApiFactory can be built, so the Lazy reads this variable
                // only at first use, after the assignment below. No login may happen before that.
                IApiFactory apiFactory = null;
                AccessManager = new UserAccessManager(
                    new Lazy<IApiFactory>(() => apiFactory), new Lazy<ITimeService>(() => TimeService),
                    new Lazy<IUnauthenticatedWeldezaApiProvider>(() => unauthenticated),
                    analyticsService, Database, AppData, new DataProtectionService(), Log);
                HttpClientProvider = new HttpClientProvider(AccessManager, analyticsService, LocalSettings.Proxy, userAgent);
                apiFactory = new ApiFactory(ApiEnvironment.Production, userAgent, HttpClientProvider, LocalSettings.Proxy, installationId, platformInfo);
                // No credentials: the accounts endpoints are used before any session exists.
                unauthenticated = UnauthenticatedWeldezaApiFactory.With(new ApiConfiguration(ApiEnvironment.Production, Credentials.None, userAgent), HttpClientProvider);

                // As the container does: on login and logout the cached settings are dropped and the
                // interactor factory is built anew around the session's API.
                AccessManager.UserLoggedIn.Subscribe(user =>
                {
                    AppData.ClearUserSettingsCache();
                    factory = createInteractorFactory(user.Api, platformInfo);
                });
                AccessManager.UserLoggedOut.Subscribe(_ =>
                {
                    AppData.ClearUserSettingsCache();
                    // After logout the factory runs with no credentials, so Factory stays usable,
                    // e.g. for GetAccessLevel.
                    factory = createInteractorFactory(apiFactory.CreateApiWith(Credentials.None, Log, TimeService), platformInfo);
                });
            }

            public static async Task<Installation> SignedIn(StandIn standIn, string email)
            {
                var installation = new Installation(standIn);
                var result = await installation.AccessManager.Login(await installation.TokenFor(email));
                Assert.IsType<AuthenticatedLoginResult>(result);
                // The first sync pulls the account's data. GetDefault on workspaces depends on it.
                await installation.Sync();
                return installation;
            }

            /// <summary>
            /// The browser step of the sign-in: the stand-in's authorize endpoint redirects back
            /// with a code, which the accounts API exchanges for tokens.
            /// </summary>
            public async Task<Weldeza.Shared.Models.Networking.INetworkingOAuthToken> TokenFor(string email)
            {
                var accounts = unauthenticated.Accounts;
                var verifier = accounts.GetCodeVerifier();
                var redirect = accounts.GetSuccessRedirectUri("weldeza-tests");
                var login = accounts.GetLoginUri(accounts.GetState(), accounts.GetCodeChallenge(verifier), redirect);
                // The login URI already has a query string, so the hint is appended with '&' and
                // the email is escaped.
                var response = await browser.GetAsync($"{login.AbsoluteUri}&login_hint={Uri.EscapeDataString(email)}");
                // A response without a Location header fails here with a null reference.
                var code = System.Web.HttpUtility.ParseQueryString(response.Headers.Location.Query)["code"];
                return await accounts.GetAccessToken(code, verifier, redirect);
            }

            /// <summary>
            /// Factory is set only by the login or logout handlers, so this needs a prior login.
            /// </summary>
            public async Task Sync()
            {
                // LastOrDefaultAsync lets a sync that ends without emitting still complete.
                await Factory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync();
                // The sync manager reports every finished job through its progress.
                await syncManager.Value.ProgressObservable.FirstAsync(progress => progress != SyncProgress.Syncing);
            }

            public async Task<ImmutableList<TimeEntry>> Entries()
                => (await Database.TimeEntries.GetAllVisible().Execute()).Where(entry => !entry.IsDeleted).ToImmutableList();

            public Task<TimeEntry> RunningEntry() => Database.TimeEntries.GetRunningTimeEntry().Execute();

            private Lazy<ISyncManager> syncManager;

            private IInteractorFactory createInteractorFactory(IWeldezaApi api, IPlatformInfo platformInfo)
            {
                // The Lazies below read this variable only when first used. By then it holds the
                // finished factory, which both the sync manager and the pomodoro and autotracking
                // services need.
                IInteractorFactory created = null;
                // Replaced whenever the factory is rebuilt on login or logout. Sync and Dispose
                // always use the latest one.
                syncManager = new Lazy<ISyncManager>(() =>
                {
                    var manager = new SyncManager(new ApiLimiter(api as IApiServiceLevelProvider, TimeService), analyticsService, created, schedulerProvider);
                    new SyncErrorHandlingService(new ErrorHandlingService()).HandleErrorsOf(manager);
                    return manager;
                });
                // Declared before the call so the autotracking Lazy can reach pomodoro.Value. Both
                // are assigned inside the argument list.
                Lazy<IPomodoroTimerService> pomodoro = null;
                Lazy<IAutotrackingService> autotracking = null;
                // The reminder, idle notification and suggestion Lazies yield null, so any path
                // that reads them gets null. The pomodoro callbacks complete at once and answer
                // true to every bool? question.
                created = new InteractorFactory(
                    Log, Database, syncManager, api, Changes, AppData, analyticsService, new NotificationService(),
                    AccessManager, new AccessRestrictionStorage(AppData), TimeService,
                    new Lazy<IReminderService>(() => null), new Lazy<IIdleNotificationService>(() => null),
                    userAgent, platformInfo, LocalSettings, new ErrorHandlingService(), new ExternalCalendarErrorHandlingService(),
                    schedulerProvider,
                    pomodoro = new Lazy<IPomodoroTimerService>(() => new PomodoroTimerService(
                        created, Database, LocalSettings, TimeService, new PathProvider(), new SoundPlayerService(), new FileSystem(), schedulerProvider,
                        () => Task.CompletedTask, () => Task.FromResult<bool?>(true), (_, _) => Task.FromResult<bool?>(true), () => Task.CompletedTask)),
                    autotracking = new Lazy<IAutotrackingService>(() => new AutotrackingService(
                        created, Database, schedulerProvider, new ForegroundWindowInfoProvider(), TimeService, pomodoro.Value, analyticsService)),
                    new Lazy<IFileSystem>(() => new FileSystem()),
                    new Lazy<ITimeEntrySuggestionsService>(() => null),
                    new Lazy<ISetupAssistantService>(() => new SetupAssistantService()));
                return created;
            }

            public void Dispose()
            {
                // Checking IsValueCreated avoids building a sync manager just to stop it.
                if (syncManager?.IsValueCreated == true)
                    syncManager.Value.ForceStopSync();
            }
        }

        /// <summary>
        /// WeldezaDatabase keeps its connection string in a static field, so each installation loads
        /// the storage assembly into a context of its own and gets a database file of its own.
        /// </summary>
        internal static class IsolatedStorage
        {
            public static (IDatabaseQueryFactory, IAppDataSource) Open(
                string directory, IDataChangeNotificationService changes, IScheduler scheduler, ITimeService timeService, IAnalyticsService analytics, ILog log)
            {
                // Loading the same file into a new context gives separate copies of its types and
                // static fields. Types are therefore looked up by name in the isolated assembly,
                // not taken from typeof.
                var storage = typeof(Weldeza.Storage.EntityFramework.WeldezaDatabase).Assembly;
                // Named by the unique temporary directory, so each installation gets a distinct
                // context.
                var context = new AssemblyLoadContext(directory);
                var isolated = context.LoadFromAssemblyPath(storage.Location);
                var database = isolated.GetType(typeof(Weldeza.Storage.EntityFramework.WeldezaDatabase).FullName);
                // Creates and migrates the database file in this installation's directory before
                // any query runs.
                database.GetMethod("InitializeAndMigrateIfNeeded").Invoke(null, new object[] { directory });

                // The delegate must be of the isolated DbContextCreator type, or Invoke rejects
                // it. An expression lambda compiled against that type builds it with
                // Create(changes) as the body.
                var creatorType = database.GetNestedType("DbContextCreator");
                var create = Expression.Call(database.GetMethod("Create"), Expression.Constant(changes));
                var creator = Expression.Lambda(creatorType, create).Compile();
                var queryFactory = (IDatabaseQueryFactory)database.GetMethod("CreateQueryFactory").Invoke(null, new object[]
                {
                    creator, changes, scheduler, new CurrentTimeProvider(() => timeService.CurrentDateTime), analytics, log
                });
                var appDataSource = (IAppDataSource)Activator.CreateInstance(
                    isolated.GetType(typeof(Weldeza.Storage.EntityFramework.Utilities.AppDataSource).FullName), creator);
                return (queryFactory, appDataSource);
            }
        }

        private sealed class SchedulerProvider : ISchedulerProvider
        {
            /// <summary>
            /// A single dedicated thread takes the place of the UI thread.
            /// </summary>
            public IScheduler MainScheduler { get; } = new EventLoopScheduler();
            public IScheduler BackgroundScheduler => TaskPoolScheduler.Default;
            public IScheduler DefaultScheduler => System.Reactive.Concurrency.DefaultScheduler.Instance;
        }

        private sealed class AnalyticsService : IAnalyticsService
        {
            public void Track(IAnalyticsEvent analyticsEvent) { }
            public void Track(Exception exception) { }
        }

        private sealed class NotificationService : INotificationService
        {
            public IObservable<Unit> Schedule(IImmutableList<Weldeza.Core.Services.Notification> notifications) => Observable.Return(Unit.Default);
            public IObservable<Unit> UnscheduleAllNotifications() => Observable.Return(Unit.Default);
        }

        private sealed class ErrorHandlingService : IErrorHandlingService
        {
            public IObservable<Unit> DeprecatedErrorReceived => Observable.Never<Unit>();
            public bool TryHandleDeprecationError(Exception error) => false;
            public bool TryHandleUnauthorizedError(Exception error) => false;
            public bool TryHandleNoWorkspaceError(Exception error) => false;
        }

        private sealed class DataProtectionService : IDataProtectionService
        {
            /// <summary>
            /// Plain Base64, so Unprotect(Protect(x)) returns x for any string.
            /// </summary>
            public string Protect(string data) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data));
            public string Unprotect(string data) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }

        private sealed class SoundPlayerService : ISoundPlayerService
        {
            public void PlayLooping(Uri uri) { }
            public void Stop() { }
        }

        private sealed class ForegroundWindowInfoProvider : IForegroundWindowInfoProvider
        {
            public WindowInfo GetForegroundWindowInfo() => null;
            public IObservable<WindowInfo> ForegroundWindowChanged => Observable.Never<WindowInfo>();
        }

        private sealed class SetupAssistantService : ISetupAssistantService
        {
            public IObservable<bool> IsSetupAssistantActive => Observable.Return(false);
            public IObservable<bool> IsNewUser => Observable.Return(false);
            public IObservable<bool> CanRevealGoals => Observable.Return(false);
            public IObservable<bool> CanRevealFavorites => Observable.Return(false);
            public IObservable<bool> IsAutoOpened => Observable.Return(false);
            public void ReportTimeEntryWasManuallyEdited() { }
            public void ReportSetupAssistantWasClosed() { }
            public Task Initialize(bool suppressAutoOpen = false) => Task.CompletedTask;
            public void Dispose() { }
        }

        private sealed class PlatformInfo : IPlatformInfo
        {
            public ReleaseChannel ReleaseChannel => ReleaseChannel.Stable;
            public string HelpUrl => "https://support.example";
            public Version Version => new Version(1, 0, 0);
            public string SemanticVersion => "1.0.0";
            public string OperatingSystem => Environment.OSVersion.ToString();
            public string ProcessBitness => Environment.Is64BitProcess ? "64" : "32";
            public string DotNetVersion => Environment.Version.ToString();
            public string StoreUrl => "https://store.example";
            public string TimezoneIdentifier => TimeZoneInfo.Local.Id;
            public string CurrentNativeLanguageCode => "en";
            public InstallationType InstallationType => InstallationType.Manual;
            public string DatabasePath => null;
        }
    }

    internal static class TimeEntryTestExtensions
    {
        /// <summary>
        /// Missing tags become an empty array. SharedWithServerUserIds is copied as given.
        /// </summary>
        public static UpdateTimeEntryDto ToUpdateDto(this TimeEntry entry, string description)
            => new UpdateTimeEntryDto(entry.Id, description, entry.Start, entry.Duration, entry.WorkspaceId, entry.ProjectId, entry.TaskId, entry.IsBillable,
                entry.TagsIds?.ToArray() ?? Array.Empty<long>(), entry.SharedWithServerUserIds.ToArray());
    }
}
