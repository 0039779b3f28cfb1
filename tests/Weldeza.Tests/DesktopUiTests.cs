using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.Core;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Core.Services;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DesktopShortcuts;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using Xunit;

namespace Weldeza.Tests
{
    /// <summary>
    /// The screens through RootViewModel, in a container that gives only the platform services as
    /// stand-ins; storage, interactors and Networking are real, against the API stand-in.
    /// </summary>
    public sealed partial class DesktopUiTests
    {
        [Fact]
        public async Task EveryScreenRootViewModelLoadsIsCreated()
        {
            using var app = await TestContainer.SignedIn();
            var root = app.RootViewModel;
            // The time entry and the goal input both need a workspace id.
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            // An entry that started an hour ago and lasted 20 minutes. The edit, split and idle
            // screens need an existing entry as input.
            var entry = await app.InteractorFactory.TimeEntries
                .Create(CreateTimeEntryDto.From(workspaceId, "Plan", DateTimeOffset.Now.AddHours(-1), duration: TimeSpan.FromMinutes(20)), TimeEntryStartOrigin.TimerPlayButton)
                .Execute();

            // Each screen is wrapped in a factory, so one that throws does not stop the others
            // from being tried.
            var screens = new Func<object>[]
            {
                () => root.Load<LoginViewModel>(),
                () => root.Load<MainViewModel>(),
                () => root.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)),
                () => root.Load<AutotrackingRuleEditorViewModel, AutotrackingRuleEditorViewModelInput>(new AutotrackingRuleEditorViewModelInput()),
                () => root.Load<NoWorkspaceViewModel>(),
                () => root.Load<ListViewModel>(),
                () => root.Load<CogwheelMenuViewModel, bool>(true),
                () => root.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)),
                () => root.Load<DescriptionDropDownViewModel>(),
                () => root.Load<ProjectDropDownViewModel, ProjectDropDownViewModel.Input>(new ProjectDropDownViewModel.Input(EntityCreationOrigin.Timer)),
                () => root.Load<MultiProjectDropDownViewModel, MultiProjectDropDownViewModelInput>(MultiProjectDropDownViewModelInput.Empty(EntityCreationOrigin.EditGoalView)),
                () => root.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(new TagsDropDownViewModel.Input(_ => false, EntityCreationOrigin.Timer)),
                () => root.Load<TimeEntrySharingDropDownViewModel, TimeEntrySharingDropDownViewModel.Input>(new TimeEntrySharingDropDownViewModel.Input(_ => false, Observable.Never<Unit>())),
                () => root.Load<CalendarViewModel>(),
                () => root.Load<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>(new EditTimeEntryDialogViewModelInput(entry, new[] { entry.Id })),
                () => root.Load<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput>(new SplitTimeEntryDialogViewModelInput(entry, SplitTimeEntryOrigin.ListItemMenu)),
                () => root.Load<TokenResetViewModel>(),
                () => root.Load<EditableTimeEntryViewModel, EditableTimeEntryViewModel.Input>(new EditableTimeEntryViewModel.Input(EntityCreationOrigin.EditView)),
                () => root.Load<NonRunningTimerViewModel, NonRunningTimerViewModel.Input>(new NonRunningTimerViewModel.Input(EntityCreationOrigin.Timer)),
                () => root.Load<FeedbackWindowViewModel>(),
                () => root.Load<TrayToolTipViewModel>(),
                () => root.Load<ActivityTimelineViewModel, ActivityTimelineViewModel.Input>(
                    new ActivityTimelineViewModel.Input(Observable.Return(60d), Observable.Return(DateTime.Today), _ => { })),
                () => root.Load<IdleNotificationViewModel, IdleNotificationMessage>(new IdleNotificationMessage(entry, entry.Start.AddMinutes(5))),
                () => root.Load<MiniTimerViewModel>(),
                () => root.Load<ProjectComboBoxViewModel, ProjectComboBoxViewModel.Input>(new ProjectComboBoxViewModel.Input(EntityCreationOrigin.PreferencesWindow)),
                () => root.Load<TagComboBoxViewModel, TagComboBoxViewModel.Input>(new TagComboBoxViewModel.Input(EntityCreationOrigin.FavoriteView)),
                () => root.Load<AutotrackingPreferencesViewModel>(),
                () => root.Load<NewsFeedViewModel>(),
                () => root.Load<FavoritesViewModel>(),
                () => root.Load<TaskbarViewModel, bool>(true),
                () => root.Load<ExportImportWindowViewModel>(),
                () => root.Load<SummaryTotalViewModel>(),
                () => root.Load<PomodoroViewModel>(),
                () => root.Load<CallToActionViewModel>(),
                () => root.Load<DurationComboBoxViewModel>(),
                () => root.Load<AlertBannerViewModel>(),
                () => root.Load<GoalsViewModel>(),
                () => root.Load<EditGoalViewModel, EditGoalViewModelInput>(EditGoalViewModelInput.Create(workspaceId)),
                () => root.Load<AutoTrackButtonViewModel>(),
                () => root.Load<WelcomeWindowViewModel>(),
                () => root.Load<SetupAssistantViewModel>(),
            };

            // All failures are collected and reported together, so a single run lists every screen
            // that cannot load.
            var failures = new List<string>();
            foreach (var load in screens)
            {
                try
                {
                    // A null result throws from Assert.NotNull and ends up in the failures list
                    // like any other exception.
                    Assert.NotNull(load());
                }
                catch (Exception exception)
                {
                    failures.Add(exception.ToString());
                }
            }

            Assert.Empty(failures);
        }

        [Fact]
        public async Task ReactivePropertyChangeReachesWhenAnyValue()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var goal = app.RootViewModel.Load<EditGoalViewModel, EditGoalViewModelInput>(EditGoalViewModelInput.Create(workspaceId));
            var names = new List<string>();

            // WhenAnyValue emits the current value as soon as it is subscribed, then each change.
            // The subscription ends after the single assignment.
            using (goal.WhenAnyValue(vm => vm.Name).Subscribe(names.Add))
                goal.Name = "Read every day";

            // The first value is the unset name, null, and the assigned one follows it.
            Assert.Equal(new[] { null, "Read every day" }, names);
        }

        [Fact]
        public async Task RequiredFeedbackTextMakesTheFormInvalidUntilItIsWritten()
        {
            using var app = await TestContainer.SignedIn();
            var feedback = app.RootViewModel.Load<FeedbackWindowViewModel>();
            // A topic is chosen first so that only the text decides whether the form is valid.
            feedback.Topic = feedback.PossibleTopics.First();

            // An empty string counts as missing text.
            feedback.FeedbackText = "";
            Assert.False(feedback.ValidationContext.IsValid);

            feedback.FeedbackText = "The timer works well.";
            Assert.True(feedback.ValidationContext.IsValid);
        }

        [Fact]
        public async Task TimerStartsTheDraftAndStopsTheRunningEntry()
        {
            using var app = await TestContainer.SignedIn();
            // The view drives the view models from the main thread, and so does the test.
            T onMain<T>(Func<T> action) => Observable.Start(action, app.SchedulerProvider.MainScheduler).Wait();

            // Observable.Start runs the action on the main scheduler. Wait blocks the test thread
            // until the action's result comes back.
            var timer = onMain(() => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            // Disposing the activation at the end of the test deactivates the timer.
            using var activation = onMain(() => timer.Activator.Activate());
            // With nothing running, the timer shows a draft that has not yet started.
            var draft = Assert.IsType<NonRunningTimerViewModel>(timer.EditableTimeEntry);
            onMain(() => { draft.DescriptionUserInput.Accept("Review the pull request"); return Unit.Default; });

            // Execute gives back the command's observable, and awaiting it waits for the command
            // to finish.
            await onMain(() => timer.Start.Execute(TimeEntryStartOrigin.TimerPlayButton));

            // The start goes through storage asynchronously, so the test waits for a running entry
            // instead of reading it at once.
            var running = await runningEntry(app, entry => entry != null);
            Assert.Equal("Review the pull request", running.Description);
            // Once an entry is running, the editable entry is replaced by the running-entry kind.
            Assert.IsType<EditableTimeEntryViewModel>(onMain(() => timer.EditableTimeEntry));

            await onMain(() => timer.Stop.Execute(TimeEntryStopOrigin.TimerStopButton));

            await runningEntry(app, entry => entry == null);
            // The list can still show the entry without a duration right after the stop, so the
            // test waits for a version of it with Duration set. It fails with a TimeoutException
            // after 20 seconds.
            var stopped = await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Select(entries => entries.SingleOrDefault(entry => entry.Id == running.Id))
                .FirstAsync(entry => entry?.Duration.HasValue == true)
                .Timeout(TimeSpan.FromSeconds(20));
            Assert.Equal("Review the pull request", stopped.Description);
        }

        [Fact]
        public async Task TheAutotrackingServiceStartsWhenTheContainerBuildsIt()
        {
            using var app = await TestContainer.SignedIn();
            // Completes on the first value of IsInitialized. It fails with a TimeoutException if
            // the service reports nothing within 20 seconds.
            await app.AutotrackingService.IsInitialized.FirstAsync().Timeout(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Waits for the first running-entry value that matches the predicate. It throws a
        /// TimeoutException if none comes within 20 seconds.
        /// </summary>
        private static async System.Threading.Tasks.Task<TimeEntry> runningEntry(TestContainer app, Func<TimeEntry, bool> predicate)
            => await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute()
                .Where(predicate)
                .FirstAsync()
                .Timeout(TimeSpan.FromSeconds(20));

        /// <summary>
        /// The container the app builds, with the platform services as plain stand-ins and a
        /// database file of its own.
        /// </summary>
        internal sealed partial class TestContainer : DependencyContainer, IDisposable
        {
            private static readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

            /// <summary>
            /// One new temporary directory per container. Both the storage and DatabasePath point
            /// into it.
            /// </summary>
            private readonly string directory = Directory.CreateTempSubdirectory("weldeza-ui").FullName;
            private IAppDataSource appData;
            private RootViewModel rootViewModel;

            /// <summary>
            /// Built lazily and then reused, so the onboarding navigation and the tests see the
            /// same instance.
            /// </summary>
            public RootViewModel RootViewModel => rootViewModel ??= new RootViewModel(this);

            private TestContainer() : base(ApiEnvironment.Production, new UserAgent("WeldezaTests", "1.0.0"))
            {
            }

            /// <summary>
            /// A new random address on every call, so each test signs up its own user and no two
            /// tests share account data.
            /// </summary>
            public static System.Threading.Tasks.Task<TestContainer> SignedIn() => SignedInAs($"ui-{Guid.NewGuid():N}@example.com");

            /// <summary>
            /// Stops sync so its background work does not keep running after the test ends.
            /// </summary>
            public void Dispose() => SyncManager.ForceStopSync();

            /// <summary>
            /// Each query factory reports changes to the container's current change service, as
            /// the container rebuilds both on login and logout.
            /// </summary>
            protected override IDatabaseQueryFactory CreateDatabaseQueryFactory()
            {
                // Storage lives in this container's own temporary directory, so containers in
                // parallel tests never share a database file.
                var (database, data) = CoreTests.IsolatedStorage.Open(directory, DataChangeNotificationsService,
                    SchedulerProvider.BackgroundScheduler, TimeService, AnalyticsService, Log);
                // Only the first opened app data source is kept. Later opens on login or logout
                // hand back a fresh query factory but leave the data source in place.
                appData ??= data;
                return database;
            }

            /// <summary>
            /// When the app data source is built before the query factory, this opens storage once
            /// so that appData gets set, and the query factory from that call is dropped. If that
            /// call returns null, the app data source is null too.
            /// </summary>
            protected override IAppDataSource CreateAppDataSource() => appData ?? (CreateDatabaseQueryFactory() == null ? null : appData);
            protected override IAccessRestrictionStorage CreateAccessRestrictionStorage() => new AccessRestrictionStorage(AppDataSource);
            protected override IReminderService CreateReminderService(bool isLoggedIn) => new ReminderService(TimeService, InteractorFactory);
            protected override IOnboardingNavigation CreateOnboardingNavigation() => new OnboardingNavigationHelper(RootViewModel, DatabaseQueryFactory, AppDataSource);
            /// <summary>
            /// Every prompt the pomodoro service raises is answered with true at once, so no dialog
            /// is ever awaited.
            /// </summary>
            protected override IPomodoroTimerService CreatePomodoroTimerService() => new PomodoroTimerService(
                InteractorFactory, DatabaseQueryFactory, LocalSettings, TimeService, PathProvider, SoundPlayerService, new FileSystem(), SchedulerProvider,
                StartPomodoroTimeEntry, () => System.Threading.Tasks.Task.FromResult<bool?>(true),
                (_, _) => System.Threading.Tasks.Task.FromResult<bool?>(true), () => Task.CompletedTask);

            protected override IUpdateService CreateAppUpdateService() => new UpdateService();
            protected override IPlatformInfo CreatePlatformInfo() => new PlatformInfo(directory);
            protected override ISchedulerProvider CreateSchedulerProvider() => new SchedulerProvider();
            protected override IAnalyticsService CreateAnalyticsService() => new AnalyticsService();
            protected override INotificationService CreateNotificationService() => new NotificationService();
            protected override IErrorHandlingService CreateErrorHandlingService() => new ErrorHandlingService();
            protected override ITimelineRecordingService CreateActivityRecordingService() => new TimelineRecordingService();
            protected override IIdleDetectionService CreateIdleDetectionService() => new IdleDetectionService();
            protected override IShutdownDetectionService CreateShutdownDetectionService() => new ShutdownDetectionService();
            protected override IHotKeyService CreateHotKeyService() => new HotKeyService();
            protected override IForegroundWindowInfoProvider CreateForegroundWindowInfoProvider() => new ForegroundWindowInfoProvider();
            protected override IDesktopShortcutsService CreateDesktopShortcutsService() => new DesktopShortcutsService();
            protected override IDataProtectionService CreateDataProtectionService() => new DataProtectionService();
            protected override ISoundPlayerService CreateSoundPlayerService() => new SoundPlayerService();
            protected override ISetupAssistantService CreateSetupAssistantService()
                => new Weldeza.WPF.Services.SetupAssistant.SetupAssistantService(InteractorFactory, DatabaseQueryFactory, LocalSettings, AppDataSource,
                    ForegroundWindowInfoProvider, TimeService, AnalyticsService);
        }

        private sealed class UpdateService : IUpdateService
        {
            public bool IsUpdateCheckEnabled => false;
            /// <summary>
            /// Reports that there are no updates once and then completes.
            /// </summary>
            public IObservable<UpdateCheckStatus> UpdateStatus => Observable.Return(UpdateCheckStatus.NoUpdatesAvailable);
            public void CheckForUpdates() { }
            public void RestartAndUpdate() { }
            /// <summary>
            /// Completes at once, so no periodic checks are ever scheduled.
            /// </summary>
            public IObservable<Unit> StartPeriodicUpdateChecks() => Observable.Empty<Unit>();
        }

        private sealed class SchedulerProvider : ISchedulerProvider
        {
            /// <summary>
            /// One dedicated thread plays the UI thread. Work scheduled here runs in order, one
            /// item at a time, which is what onMain in the timer test relies on.
            /// </summary>
            public IScheduler MainScheduler { get; } = new EventLoopScheduler();
            public IScheduler BackgroundScheduler => TaskPoolScheduler.Default;
            public IScheduler DefaultScheduler => System.Reactive.Concurrency.DefaultScheduler.Instance;
        }

        private sealed class PlatformInfo(string directory) : IPlatformInfo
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
            /// <summary>
            /// The database file sits in the same temporary directory that the storage is opened
            /// in.
            /// </summary>
            public string DatabasePath => Path.Combine(directory, "database.sqlite");
        }

        private sealed class AnalyticsService : IAnalyticsService
        {
            public void Track(IAnalyticsEvent analyticsEvent) { }
            public void Track(Exception exception) { }
        }

        private sealed class NotificationService : INotificationService
        {
            /// <summary>
            /// Emits one value and completes, as if scheduling had succeeded.
            /// </summary>
            public IObservable<Unit> Schedule(System.Collections.Immutable.IImmutableList<Weldeza.Core.Services.Notification> notifications) => Observable.Return(Unit.Default);
            public IObservable<Unit> UnscheduleAllNotifications() => Observable.Return(Unit.Default);
        }

        private sealed class ErrorHandlingService : IErrorHandlingService
        {
            /// <summary>
            /// Never emits and never completes, so subscribers stay attached without receiving
            /// anything.
            /// </summary>
            public IObservable<Unit> DeprecatedErrorReceived => Observable.Never<Unit>();
            /// <summary>
            /// Every handler returns false, so no error is ever treated as handled here.
            /// </summary>
            public bool TryHandleDeprecationError(Exception error) => false;
            public bool TryHandleUnauthorizedError(Exception error) => false;
            public bool TryHandleNoWorkspaceError(Exception error) => false;
        }

        private sealed class TimelineRecordingService : ITimelineRecordingService
        {
            public IObservable<Unit> EventRecorded => Observable.Never<Unit>();
            public void SwitchRecording(bool isOn) { }
            public void Dispose() { }
        }

        private sealed class IdleDetectionService : IIdleDetectionService
        {
            /// <summary>
            /// Never emits, so idle time is never reported.
            /// </summary>
            public IObservable<long> IdleSeconds => Observable.Never<long>();
            public void Dispose() { }
        }

        private sealed class ShutdownDetectionService : IShutdownDetectionService
        {
            public IObservable<Unit> ShutdownEvents => Observable.Never<Unit>();
            public void WaitWithShutdownUntilTimeEntryIsStopped() { }
        }

        private sealed class HotKeyService : IHotKeyService
        {
            /// <summary>
            /// Never emits, so no hotkey ever fires.
            /// </summary>
            public IObservable<Unit> RegisterHotKey(HotKey hotKey) => Observable.Never<Unit>();
            public void UnregisterAllHotKeys() { }
        }

        private sealed class ForegroundWindowInfoProvider : IForegroundWindowInfoProvider
        {
            /// <summary>
            /// Callers get null, meaning that no foreground window is known.
            /// </summary>
            public WindowInfo GetForegroundWindowInfo() => null;
            public IObservable<WindowInfo> ForegroundWindowChanged => Observable.Never<WindowInfo>();
        }

        private sealed class DesktopShortcutsService : IDesktopShortcutsService
        {
            public void CreateShortcut(DesktopShortcut shortcut) { }
        }

        private sealed class DataProtectionService : IDataProtectionService
        {
            /// <summary>
            /// Protect is plain Base64 of the UTF-8 bytes, so values round-trip: "ab" becomes
            /// "YWI=", and Unprotect turns "YWI=" back into "ab".
            /// </summary>
            public string Protect(string data) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data));
            /// <summary>
            /// Throws a FormatException for any input that is not Base64.
            /// </summary>
            public string Unprotect(string data) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }

        private sealed class SoundPlayerService : ISoundPlayerService
        {
            public void PlayLooping(Uri uri) { }
            public void Stop() { }
        }
    }
}
