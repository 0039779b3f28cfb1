using System;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using Weldeza.Core;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Storage;
using Weldeza.Storage.EntityFramework;
using Weldeza.Storage.EntityFramework.Utilities;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using Weldeza.WPF.Services;
using Weldeza.WPF.Services.Analytics;
using Weldeza.WPF.Services.SetupAssistant;
using Weldeza.WPF.Services.Win32;

namespace Weldeza.WPF.Startup
{
    /// <summary>
    /// The Windows side of the object graph: the classes that stand behind DependencyContainer's
    /// platform methods. Create methods that run inside the base constructor (analytics, query
    /// factory, app data source, data protection) touch no fields of this class.
    /// </summary>
    public sealed class WpfDependencyContainer : DependencyContainer
    {
        private readonly Lazy<RootViewModel> rootViewModel;

        public static WpfDependencyContainer Instance { get; private set; }

        public RootViewModel RootViewModel => rootViewModel.Value;

        private WpfDependencyContainer()
            : base(ApiEnvironmentManager.CurrentEnvironment, new UserAgent("WeldezaDesktop", AssemblyInfoReader.SemanticVersion))
        {
            rootViewModel = new Lazy<RootViewModel>(() => new RootViewModel(this));
        }

        public static void EnsureInitialized()
            => Instance ??= new WpfDependencyContainer();

        /// <summary>
        /// Creates or migrates the database file; nothing reads settings or data before this.
        /// </summary>
        public void EnsureDatabaseInitialized()
            => WeldezaDatabase.InitializeAndMigrateIfNeeded(PathProvider.ApplicationExecutablePath);

        protected override IUpdateService CreateAppUpdateService()
            => new SquirrelUpdateService(InteractorFactory, AnalyticsService, PathProvider, LocalSettings, SyncManager,
                PlatformInfo.ReleaseChannel);

        protected override IPlatformInfo CreatePlatformInfo()
            => new WpfPlatformInfo(PathProvider);

        protected override ISchedulerProvider CreateSchedulerProvider()
            => new WpfSchedulerProvider();

        protected override IAccessRestrictionStorage CreateAccessRestrictionStorage()
            => new AccessRestrictionStorage(AppDataSource);

        protected override IAnalyticsService CreateAnalyticsService()
            => new AnalyticsService(
                new PosthogAnalyticsProvider(() => InteractorFactory, TimeService),
                new SentryAnalyticsProvider());

        protected override INotificationService CreateNotificationService()
            => new NotificationService();

        protected override IDatabaseQueryFactory CreateDatabaseQueryFactory()
            => WeldezaDatabase.CreateQueryFactory(
                () => WeldezaDatabase.Create(DataChangeNotificationsService),
                DataChangeNotificationsService,
                SchedulerProvider.BackgroundScheduler,
                () => TimeService.CurrentDateTime,
                AnalyticsService,
                Log);

        protected override IAppDataSource CreateAppDataSource()
            => new AppDataSource(() => WeldezaDatabase.Create(DataChangeNotificationsService));

        protected override IErrorHandlingService CreateErrorHandlingService()
            => new ErrorHandlingService(() => RootViewModel);

        protected override IReminderService CreateReminderService(bool isLoggedIn)
            => isLoggedIn
                ? new Weldeza.Core.Services.ReminderService(TimeService, InteractorFactory)
                : Weldeza.Core.Services.ReminderService.NoReminders;

        protected override ITimelineRecordingService CreateActivityRecordingService()
            => new TimelineRecordingService(InteractorFactory, ForegroundWindowInfoProvider, TimeService);

        protected override IIdleDetectionService CreateIdleDetectionService()
            => new IdleDetectionService(SchedulerProvider.BackgroundScheduler);

        protected override IShutdownDetectionService CreateShutdownDetectionService()
            => new ShutdownDetectionService();

        protected override IHotKeyService CreateHotKeyService()
            => new HotKeyService();

        protected override IForegroundWindowInfoProvider CreateForegroundWindowInfoProvider()
            => new ForegroundWindowInfoProvider(SchedulerProvider.BackgroundScheduler);

        protected override IDesktopShortcutsService CreateDesktopShortcutsService()
            => new DesktopShortcutsService(PathProvider);

        protected override IDataProtectionService CreateDataProtectionService()
            => new DataProtectionService();

        protected override IPomodoroTimerService CreatePomodoroTimerService()
            => new PomodoroTimerService(
                InteractorFactory,
                DatabaseQueryFactory,
                LocalSettings,
                TimeService,
                PathProvider,
                SoundPlayerService,
                FileSystem,
                SchedulerProvider,
                StartPomodoroTimeEntry,
                () => RootViewModel.PomodoroStartConfirmationDialog.Handle(Unit.Default).ToTask(),
                (title, info) => RootViewModel.PomodoroStopConfirmationDialog.Handle((title, info)).ToTask(),
                () => RootViewModel.PomodoroAutotrackingAndIdleDisclaimerDialog.Handle(Unit.Default).ToTask());

        protected override ISoundPlayerService CreateSoundPlayerService()
            => new SoundPlayerService();

        /// <summary>
        /// The query factory is rebuilt at login and logout, so each navigation takes the current one.
        /// </summary>
        protected override IOnboardingNavigation CreateOnboardingNavigation()
            => new CurrentOnboardingNavigation(() => new OnboardingNavigationHelper(RootViewModel, DatabaseQueryFactory, AppDataSource));

        protected override ISetupAssistantService CreateSetupAssistantService()
            => new SetupAssistantService(InteractorFactory, DatabaseQueryFactory, LocalSettings, AppDataSource,
                ForegroundWindowInfoProvider, TimeService, AnalyticsService);

        protected override IOnboardingService CreateOnboardingService()
            => new OnboardingService(InteractorFactory, AnalyticsService, DatabaseQueryFactory, TimeService, SchedulerProvider);

        private sealed class CurrentOnboardingNavigation(Func<IOnboardingNavigation> create) : IOnboardingNavigation
        {
            public Task NavigateToOnboardingOrProceed() => create().NavigateToOnboardingOrProceed();
        }
    }
}
