using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.DesktopShortcuts;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Core.Desktop.UI;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What the desktop feature tests need of the test container: signing in a given account, and the
        /// platform services whose use the tests assert, as recording stand-ins given through the
        /// container's interface.
        /// </summary>
        internal sealed partial class TestContainer : IDependencyContainer
        {
            public RecordingTimeline Timeline { get; } = new RecordingTimeline();
            ITimelineRecordingService IDependencyContainer.TimelineRecordingService => Timeline;
            public RecordingHotKeys HotKeys { get; } = new RecordingHotKeys();
            IHotKeyService IDependencyContainer.HotKeyService => HotKeys;
            public RecordingShortcuts Shortcuts { get; } = new RecordingShortcuts();
            IDesktopShortcutsService IDependencyContainer.DesktopShortcutsService => Shortcuts;
            public RecordingUpdates Updates { get; } = new RecordingUpdates();
            IUpdateService IDependencyContainer.UpdateService => Updates;
            public RecordingShutdown Shutdown { get; } = new RecordingShutdown();
            IShutdownDetectionService IDependencyContainer.ShutdownDetectionService => Shutdown;
            public RecordingAnalytics Analytics { get; } = new RecordingAnalytics();
            IAnalyticsService IDependencyContainer.AnalyticsService => Analytics;
            public RecordingStartup Startup { get; } = new RecordingStartup();
            protected override ILaunchOnStartupService CreateLaunchOnStartupService() => Startup;

            /// <summary>
            /// As the WPF container: the onboarding hints are on.
            /// </summary>
            protected override IOnboardingService CreateOnboardingService()
                => new OnboardingService(InteractorFactory, AnalyticsService, DatabaseQueryFactory, TimeService, SchedulerProvider);

            /// <summary>
            /// Signs in the given account (the stand-in's owner and teammate share one workspace).
            /// </summary>
            public static async System.Threading.Tasks.Task<TestContainer> SignedInAs(string email)
            {
                _ = WeldezaApiStandIn.Root;
                var container = new TestContainer();
                _ = container.RootViewModel;
                var accounts = container.UnauthenticatedWeldezaApiProvider.Accounts;
                var verifier = accounts.GetCodeVerifier();
                var redirect = accounts.GetSuccessRedirectUri("weldeza-ui-tests");
                var login = accounts.GetLoginUri(accounts.GetState(), accounts.GetCodeChallenge(verifier), redirect);
                var response = await browser.GetAsync($"{login.AbsoluteUri}&login_hint={Uri.EscapeDataString(email)}");
                var code = System.Web.HttpUtility.ParseQueryString(response.Headers.Location.Query)["code"];
                await container.UserAccessManager.Login(await accounts.GetAccessToken(code, verifier, redirect));
                await container.Synced();
                return container;
            }

            /// <summary>
            /// Runs on the main event loop, where the views drive their view models (at once when
            /// a test continues there after awaiting what a view model delivers on it; the loop's
            /// thread is the one Rx names "Event Loop").
            /// </summary>
            public T OnMain<T>(Func<T> action)
                => System.Threading.Thread.CurrentThread.Name?.StartsWith("Event Loop") == true
                    ? action()
                    : Observable.Start(action, SchedulerProvider.MainScheduler).Wait();

            public void OnMain(Action action) => OnMain(() => { action(); return Unit.Default; });

            /// <summary>
            /// Windows starts the app with this command text (typed, a jump task, a desktop shortcut),
            /// split into arguments as Windows splits it, and the app's CommandLineManager runs the verb.
            /// Each run is a first copy of its own: a later copy's hand-over over the named pipe never
            /// ends on Linux, where the pipe does not report the other end closing.
            /// </summary>
            public void Run(string commandText)
            {
                var arguments = System.Text.RegularExpressions.Regex.Matches(commandText, "\"([^\"]*)\"|\\S+")
                    .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Value).ToArray();
                var copy = new Weldeza.WPF.Startup.SingleInstanceAppManager(arguments, System.IO.Path.Combine(directory, Guid.NewGuid().ToString()));
                _ = new Weldeza.WPF.CommandLineInterface.CommandLineManager(copy, arguments, this);
            }

            /// <summary>
            /// Answers the dialog as the user does by clicking its primary button.
            /// </summary>
            public IDisposable Confirm<TViewModel, TInput>(ViewModelInteraction<TViewModel, TInput, bool?> dialog)
                => dialog.RegisterHandler(context => context.SetOutput(true));

            /// <summary>
            /// A full sync, as the sync button runs it, awaited to its end and until nothing the tests
            /// read on the server waits to be pushed: entries, projects, tags, goals, favourites and
            /// preferences (one asked for while another runs may end before the other's changes are
            /// sent). A change the server refuses stays unsynced, so that wait ends after twenty seconds
            /// (a busy machine can take more than five for a push).
            /// </summary>
            public async Task Synced()
            {
                await InteractorFactory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync();
                await SyncManager.ProgressObservable.FirstAsync(progress => progress != Weldeza.Core.Sync.SyncProgress.Syncing);
                for (var waited = 0; waited < 20000 && await unsynced(); waited += 100)
                    await Task.Delay(100);
            }

            private async System.Threading.Tasks.Task<bool> unsynced()
                => !(await InteractorFactory.Misc.GetUnsyncedEntities().Execute()).IsEmpty
                    || (await DatabaseQueryFactory.Goals.Get().Execute()).Any(goal => goal.SyncStatus != SyncStatus.InSync)
                    || (await DatabaseQueryFactory.Favorites.Get().Execute()).Any(favorite => favorite.SyncStatus != SyncStatus.InSync)
                    || (await DatabaseQueryFactory.Preferences.Get().Execute()).SyncStatus != SyncStatus.InSync;
        }
    
        /// <summary>
        /// The recorder of app usage: what it was told, and a way to report a recorded event.
        /// </summary>
        internal sealed class RecordingTimeline : ITimelineRecordingService
        {
            public Subject<Unit> Recorded { get; } = new Subject<Unit>();
            public BehaviorSubject<bool> IsRecording { get; } = new BehaviorSubject<bool>(false);
            public IObservable<Unit> EventRecorded => Recorded;
            public void SwitchRecording(bool isOn) => IsRecording.OnNext(isOn);
            public void Dispose() { }
        }

        /// <summary>
        /// The system-wide hotkeys: those registered now, each pressable.
        /// </summary>
        internal sealed class RecordingHotKeys : IHotKeyService
        {
            private readonly Dictionary<HotKey, Subject<Unit>> registered = new Dictionary<HotKey, Subject<Unit>>();

            public IObservable<Unit> RegisterHotKey(HotKey hotKey)
            {
                lock (registered)
                    return registered[hotKey] = new Subject<Unit>();
            }

            public void UnregisterAllHotKeys()
            {
                lock (registered)
                    registered.Clear();
            }

            public bool Press(HotKey hotKey)
            {
                Subject<Unit> pressed;
                lock (registered)
                    if (!registered.TryGetValue(hotKey, out pressed))
                        return false;
                pressed.OnNext(Unit.Default);
                return true;
            }
        }

        /// <summary>
        /// The shortcuts put on the desktop.
        /// </summary>
        internal sealed class RecordingShortcuts : IDesktopShortcutsService
        {
            public System.Collections.Concurrent.ConcurrentQueue<DesktopShortcut> Created { get; } = new System.Collections.Concurrent.ConcurrentQueue<DesktopShortcut>();
            public void CreateShortcut(DesktopShortcut shortcut) => Created.Enqueue(shortcut);
        }

        /// <summary>
        /// The installer's updates: the status it reports, and the checks and restarts asked of it.
        /// </summary>
        internal sealed class RecordingUpdates : IUpdateService
        {
            private int checks, restarts, periodic;
            public BehaviorSubject<UpdateCheckStatus> Status { get; } = new BehaviorSubject<UpdateCheckStatus>(UpdateCheckStatus.NoUpdatesAvailable);
            public (int Checks, int Restarts, int Periodic) Asked => (checks, restarts, periodic);
            public bool IsUpdateCheckEnabled => true;
            public IObservable<UpdateCheckStatus> UpdateStatus => Status;
            public void CheckForUpdates() => System.Threading.Interlocked.Increment(ref checks);
            public void RestartAndUpdate() => System.Threading.Interlocked.Increment(ref restarts);
            public IObservable<Unit> StartPeriodicUpdateChecks()
                => Observable.Create<Unit>(_ => { System.Threading.Interlocked.Increment(ref periodic); return System.Reactive.Disposables.Disposable.Empty; });
        }

        /// <summary>
        /// Windows ending the session, and how often shutdown was held back for a stop.
        /// </summary>
        internal sealed class RecordingShutdown : IShutdownDetectionService
        {
            public Subject<Unit> SessionEnding { get; } = new Subject<Unit>();
            public int Waits { get; private set; }
            public IObservable<Unit> ShutdownEvents => SessionEnding;
            public void WaitWithShutdownUntilTimeEntryIsStopped() => Waits++;
        }

        /// <summary>
        /// The analytics the view models track.
        /// </summary>
        internal sealed class RecordingAnalytics : IAnalyticsService
        {
            public System.Collections.Concurrent.ConcurrentQueue<IAnalyticsEvent> Tracked { get; } = new System.Collections.Concurrent.ConcurrentQueue<IAnalyticsEvent>();
            public void Track(IAnalyticsEvent analyticsEvent) => Tracked.Enqueue(analyticsEvent);
            public void Track(Exception exception) { }
        }

        /// <summary>
        /// The Run entry of the registry: whether it is there, and each change asked of it.
        /// </summary>
        internal sealed class RecordingStartup : ILaunchOnStartupService
        {
            public BehaviorSubject<bool> Saved { get; } = new BehaviorSubject<bool>(false);
            public bool LaunchOnStartup => Saved.Value;
            public void SaveLaunchOnStartupRegistry(bool launchOnStartup, IPathProvider pathProvider) => Saved.OnNext(launchOnStartup);
        }
    }
}

namespace Weldeza.WPF.Services.SetupAssistant
{
    using Weldeza.Core.Services.SetupAssistant;
    using Weldeza.Shared.Models.SetupAssistant;

    /// <summary>
    /// What 001's setup assistant reads from Windows alone (WPF's key presses, user32's last
    /// input): here the user presses no shortcut and is never idle for an hour.
    /// </summary>
    public class ShortcutsRevealStrategy : ISetupItemRevealStrategy
    {
        public SetupAssistantItemType ItemType => SetupAssistantItemType.Shortcuts;
        public IObservable<bool> CanReveal => Observable.Never<bool>();
    }

    public class IdleDetectionRevealStrategy : ISetupItemRevealStrategy
    {
        public IdleDetectionRevealStrategy(Weldeza.Core.Interactors.IInteractorFactory interactorFactory) { }
        public SetupAssistantItemType ItemType => SetupAssistantItemType.IdleDetection;
        public IObservable<bool> CanReveal => Observable.Never<bool>();
    }
}
