using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Web;
using System;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Core.Services;
using Weldeza.Core;
using Weldeza.Networking.Network;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What the timer, tracking aid and calendar tests need besides the shared body: a clock the test drives, idle periods and
        /// foreground windows the test sets.
        /// </summary>
        internal sealed partial class TestContainer
        {
            [ThreadStatic] private static IScheduler nextClock;

            private readonly IScheduler clock = nextClock;

            /// <summary>Idle seconds as the platform reports them.</summary>
            public Subject<long> IdleSeconds { get; } = new Subject<long>();

            /// <summary>The window that comes to the front.</summary>
            public BehaviorSubject<WindowInfo> ForegroundWindow { get; } = new BehaviorSubject<WindowInfo>(null);

            /// <summary>Signs in a container whose time service runs on the given scheduler.</summary>
            public static async System.Threading.Tasks.Task<TestContainer> SignedIn(IScheduler clock)
            {
                nextClock = clock;
                try { return await SignedIn(); }
                finally { nextClock = null; }
            }

            /// <summary>Runs on the main event loop and waits off it for the task to end.</summary>
            public async Task OnMain(Func<Task> action) => await offMain(Observable.FromAsync(action, SchedulerProvider.MainScheduler));

            /// <summary>Executes a command from the main event loop and waits off it for the command to end.</summary>
            public async System.Threading.Tasks.Task<T> Execute<T>(Func<IObservable<T>> execute)
                => await offMain(Observable.Defer(execute).SubscribeOn(SchedulerProvider.MainScheduler).LastOrDefaultAsync());

            /// <summary>
            /// Waits for the first value that satisfies the predicate, watching from the main event
            /// loop, where the view models change.
            /// </summary>
            public async System.Threading.Tasks.Task<T> Seen<T>(IObservable<T> source, Func<T, bool> predicate)
                => await offMain(source.SubscribeOn(SchedulerProvider.MainScheduler).Where(predicate).FirstAsync());

            /// <summary>
            /// What a bound list shows now and after each change, looked at from the main event loop
            /// where it changes (listening before the first look, so a change in between is not missed).
            /// </summary>
            public IObservable<System.Collections.Generic.IReadOnlyList<T>> Shown<T>(System.Collections.ObjectModel.ReadOnlyObservableCollection<T> list)
                => Observable.Create<System.Collections.Generic.IReadOnlyList<T>>(observer =>
                {
                    System.Collections.Specialized.NotifyCollectionChangedEventHandler changed = (_, _) => observer.OnNext(System.Linq.Enumerable.ToList(list));
                    ((System.Collections.Specialized.INotifyCollectionChanged)list).CollectionChanged += changed;
                    observer.OnNext(System.Linq.Enumerable.ToList(list));
                    return () => ((System.Collections.Specialized.INotifyCollectionChanged)list).CollectionChanged -= changed;
                }).SubscribeOn(SchedulerProvider.MainScheduler);

            // The test goes on off the main event loop, so that it can wait for it.
            private static IObservable<T> offMain<T>(IObservable<T> source)
                => source.Timeout(TimeSpan.FromSeconds(30)).ObserveOn(TaskPoolScheduler.Default);

            public static TestContainer SignedOut()
            {
                _ = WeldezaApiStandIn.Root;
                return new TestContainer();
            }

            /// <summary>The app started again on the database file the previous run left.</summary>
            public static TestContainer Restarted(TestContainer previous)
            {
                var next = SignedOut();
                // Through SQLite, so what still sits in the write-ahead log comes along.
                using var source = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={previous.databaseFile}");
                using var target = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={next.databaseFile}");
                source.Open();
                source.BackupDatabase(target);
                return next;
            }

            /// <summary>
            /// The browser step: the page the screen opens signs the user in and sends the code
            /// back, which the deep link hands to the screen.
            /// </summary>
            public async Task SignInThrough(AuthenticationHandlerViewModelBase screen, ReactiveCommand<Unit, Unit> open, string email)
            {
                await Execute(() => open.Execute());
                var page = await screen.AccountsUrl.FirstAsync();
                var redirect = (await browser.GetAsync($"{page}&login_hint={Uri.EscapeDataString(email)}")).Headers.Location;
                var query = HttpUtility.ParseQueryString(redirect.Query);
                await OnMain(() => screen.HandleAuthenticationResponse(query["code"], query["state"]));
            }

            /// <summary>What the stand-in holds for the signed-in user.</summary>
            public System.Threading.Tasks.Task<ISyncPullResponse> OnServer()
                => ApiFactory.CreateApiWith(Credentials.WithAccessToken(UserAccessManager.GetSavedAccessToken), Log, TimeService).SyncApi.Pull();

            /// <summary>The stand-in forgets the session's tokens, as when they expire.</summary>
            public async Task ExpireSession()
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(WeldezaApiStandIn.Root, "api/v9/me/logout"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", UserAccessManager.GetSavedAccessToken());
                (await browser.SendAsync(request)).EnsureSuccessStatusCode();
            }

            /// <summary>
            /// The server changes one of the user's entities itself, as when it closes a recurrence
            /// of a goal that was met.
            /// </summary>
            public async Task ChangeOnServer(string kind, long serverId, Newtonsoft.Json.Linq.JObject changes)
            {
                var push = new Newtonsoft.Json.Linq.JObject { [kind] = new Newtonsoft.Json.Linq.JArray(new Newtonsoft.Json.Linq.JObject
                    { ["type"] = "update", ["meta"] = new Newtonsoft.Json.Linq.JObject { ["id"] = serverId }, ["payload"] = changes }) };
                using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(WeldezaApiStandIn.Root, $"sync/push/{Guid.NewGuid()}"))
                    { Content = new StringContent(push.ToString(), System.Text.Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", UserAccessManager.GetSavedAccessToken());
                (await browser.SendAsync(request)).EnsureSuccessStatusCode();
            }

            // Where the storage keeps the file for the container's directory.
            private string databaseFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Weldeza Track", directory.ToSha256(), "database.sqlite");

            protected override ITimeService CreateTimeService() => new TimeService(clock ?? SchedulerProvider.DefaultScheduler);

            protected override IIdleNotificationService CreateIdleNotificationService()
                => new IdleNotificationService(InteractorFactory, new Idle(IdleSeconds), TimeService, SchedulerProvider);

            /// <summary>As the container builds it, watching the windows the test brings forward.</summary>
            protected override IAutotrackingService CreateAutotrackingService()
            {
                var service = new AutotrackingService(InteractorFactory, DatabaseQueryFactory, SchedulerProvider, new Foreground(ForegroundWindow),
                    TimeService, PomodoroTimerService, AnalyticsService);
                _ = service.Initialize();
                return service;
            }

            private sealed class Idle(IObservable<long> seconds) : IIdleDetectionService
            {
                public IObservable<long> IdleSeconds => seconds;
                public void Dispose() { }
            }

            private sealed class Foreground(BehaviorSubject<WindowInfo> window) : IForegroundWindowInfoProvider
            {
                public WindowInfo GetForegroundWindowInfo() => window.Value;
                public IObservable<WindowInfo> ForegroundWindowChanged => window.Where(info => info != null);
            }
        }
    }
}
