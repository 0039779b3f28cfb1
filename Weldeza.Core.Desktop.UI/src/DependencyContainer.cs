/*
 * Builds and holds the desktop app's shared services, each wrapped in a Lazy<T> so it is created
 * on the first read of its property and at most once per Lazy instance. A subclass supplies the
 * platform-specific pieces through abstract Create methods. The other pieces have virtual defaults
 * that pull their own dependencies through the other properties, so one property read can set off
 * a chain of creations. The constructor wires every lazy, builds the UserAccessManager eagerly and
 * subscribes to its login and logout streams. On each login or logout the services that ran for
 * the previous session are disposed and the per-session lazies are replaced, so later reads build
 * fresh instances, while readonly lazies keep the instance they first built.
 */
using System;
using System.IO.Abstractions;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Services.Logging;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Services.TimeEntrySuggestions.Providers;
using Weldeza.Core.Sync;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Networking.NewsApi;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Services.AbTesting;

namespace Weldeza.Core.Desktop.UI
{
    /// <summary>
    /// Subclasses only add the platform factories; everything else about creation order and session
    /// renewal lives here.
    /// </summary>
    public abstract class DependencyContainer : IDependencyContainer
    {
        /// <summary>
        /// Shared by the API factory, the HTTP client provider, the unauthenticated API
        /// configuration and the interactor factory, so every client built here reports the same
        /// agent.
        /// </summary>
        private readonly UserAgent userAgent;

        /// <summary>
        /// Holds the anonymous API before login and the logged-in user's API after it, and is
        /// swapped on each session change. Every non-readonly Lazy field in this class is replaced
        /// by RecreateLazyDependenciesForLogin.
        /// </summary>
        private Lazy<IWeldezaApi> api;
        private Lazy<IIdleNotificationService> idleNotification;
        /// <summary>
        /// The limiter's factory reads the api field when it runs, so which API it wraps depends on
        /// which session is current when the limiter is first forced.
        /// </summary>
        private Lazy<IApiLimiter> apiLimiter;

        /// <summary>
        /// These four are assigned once in the constructor and never replaced, so they survive
        /// every login and logout.
        /// </summary>
        public IPathProvider PathProvider { get; }
        public IUserAccessManager UserAccessManager { get; }
        public ApiEnvironment ApiEnvironment { get; }
        public ILog Log { get; }

        private Lazy<ISyncManager> syncManager;
        /// <summary>
        /// Each read goes through the field's current Lazy, so after a session change this returns
        /// the new session's instance. A caller that stored an earlier instance keeps the old one.
        /// </summary>
        public ISyncManager SyncManager => syncManager.Value;

        private Lazy<IInteractorFactory> interactorFactory;
        public IInteractorFactory InteractorFactory => interactorFactory.Value;

        private readonly Lazy<IApiFactory> apiFactory;
        public IApiFactory ApiFactory => apiFactory.Value;

        private readonly Lazy<ITimeService> timeService;
        public ITimeService TimeService => timeService.Value;

        private readonly Lazy<IPlatformInfo> platformInfo;
        public IPlatformInfo PlatformInfo => platformInfo.Value;

        private readonly Lazy<ISchedulerProvider> schedulerProvider;
        public ISchedulerProvider SchedulerProvider => schedulerProvider.Value;

        private readonly Lazy<IAccessRestrictionStorage> accessRestrictionsStorage;
        public IAccessRestrictionStorage AccessRestrictionStorage => accessRestrictionsStorage.Value;

        private readonly Lazy<IAnalyticsService> analyticsService;
        public IAnalyticsService AnalyticsService => analyticsService.Value;

        /// <summary>
        /// No public property exposes this; it is forced only inside CreateInteractorFactory, which
        /// hands the built instance to the interactor factory.
        /// </summary>
        private readonly Lazy<INotificationService> notificationService;

        private readonly Lazy<ISyncErrorHandlingService> syncErrorHandlingService;
        public ISyncErrorHandlingService SyncErrorHandlingService => syncErrorHandlingService.Value;

        private readonly Lazy<IErrorHandlingService> errorHandlingService;
        public IErrorHandlingService ErrorHandlingService => errorHandlingService.Value;

        private readonly Lazy<IExternalCalendarErrorHandlingService> externalCalendarErrorHandlingService;
        public IExternalCalendarErrorHandlingService ExternalCalendarErrorHandlingService => externalCalendarErrorHandlingService.Value;

        private readonly Lazy<HttpClientProvider> httpClientProvider;
        public HttpClientProvider HttpClientProvider => httpClientProvider.Value;

        private Lazy<IDataChangeNotificationService> dataChangeNotificationsService;
        public IDataChangeNotificationService DataChangeNotificationsService => dataChangeNotificationsService.Value;

        private readonly Lazy<IAppDataSource> appDataSource;
        private Lazy<IDatabaseQueryFactory> databaseQueryFactory;
        public IDatabaseQueryFactory DatabaseQueryFactory => databaseQueryFactory.Value;
        public IAppDataSource AppDataSource => appDataSource.Value;

        private readonly Lazy<IUpdateService> appUpdateService;
        public IUpdateService UpdateService => appUpdateService.Value;

        private Lazy<IReminderService> reminderService;
        public IReminderService ReminderService => reminderService.Value;

        private Lazy<ITimelineRecordingService> activityRecording;
        public ITimelineRecordingService TimelineRecordingService => activityRecording.Value;

        /// <summary>
        /// Replaced on login but not on logout, so after logout the last logged-in session's
        /// settings object is still served.
        /// </summary>
        public ILocalSettings LocalSettings => localSettingsStorage.Value;
        private Lazy<ILocalSettings> localSettingsStorage;

        /// <summary>
        /// Readonly and never recreated, so the installation id is read from the data source once
        /// per container, on first access.
        /// </summary>
        private readonly Lazy<string> installationId;
        public string InstallationId => installationId.Value;

        private readonly Lazy<ILoginAnalyticsWithStorage> loginAnalyticsWithStorage;
        public ILoginAnalyticsWithStorage LoginAnalytics => loginAnalyticsWithStorage.Value;

        private readonly Lazy<IShutdownDetectionService> shutdownDetectionService;
        public IShutdownDetectionService ShutdownDetectionService => shutdownDetectionService.Value;

        private readonly Lazy<IHotKeyService> hotKeyService;
        public IHotKeyService HotKeyService => hotKeyService.Value;

        private Lazy<IAutotrackingService> autotrackingService;
        public IAutotrackingService AutotrackingService => autotrackingService.Value;

        private readonly Lazy<IAutotrackingRuleViewModelFactory> autotrackingRuleViewModelFactory;
        public IAutotrackingRuleViewModelFactory AutotrackingRuleViewModelFactory => autotrackingRuleViewModelFactory.Value;

        private readonly Lazy<IForegroundWindowInfoProvider> foregroundWindowInfoProvider;
        public IForegroundWindowInfoProvider ForegroundWindowInfoProvider => foregroundWindowInfoProvider.Value;

        private readonly Lazy<IUnauthenticatedWeldezaApiProvider> unauthenticatedWeldezaApiProvider;
        public IUnauthenticatedWeldezaApiProvider UnauthenticatedWeldezaApiProvider => unauthenticatedWeldezaApiProvider.Value;

        private Lazy<IPomodoroTimerService> pomodoroTimerService;
        public IPomodoroTimerService PomodoroTimerService => pomodoroTimerService.Value;

        private readonly Lazy<INewsService> newsService;
        public INewsService NewsService => newsService.Value;

        private readonly Lazy<INewsApi> newsApi;
        public INewsApi NewsApi => newsApi.Value;

        private Lazy<IOnboardingService> onboardingService;
        public IOnboardingService OnboardingService => onboardingService.Value;

        private readonly Lazy<IOnboardingNavigation> onboardingNavigation;
        public IOnboardingNavigation OnboardingNavigation => onboardingNavigation.Value;

        private readonly Lazy<IFileSystem> fileSystem;
        public IFileSystem FileSystem => fileSystem.Value;

        private readonly Lazy<IDesktopShortcutsService> desktopShortcutsService;
        public IDesktopShortcutsService DesktopShortcutsService => desktopShortcutsService.Value;

        private Lazy<IIdleDetectionService> idleDetectionService;
        public IIdleDetectionService IdleDetectionService => idleDetectionService.Value;

        private Lazy<ITimeEntrySuggestionsService> timeEntrySuggestionsService;
        public ITimeEntrySuggestionsService TimeEntrySuggestionsService => timeEntrySuggestionsService.Value;

        private readonly Lazy<IAbTestingService> abTestingService;
        public IAbTestingService AbTestingService => abTestingService.Value;

        private readonly Lazy<IDataProtectionService> dataProtectionService;
        public IDataProtectionService DataProtectionService => dataProtectionService.Value;

        private readonly Lazy<ISoundPlayerService> soundPlayerService;
        public ISoundPlayerService SoundPlayerService => soundPlayerService.Value;

        private readonly Lazy<ITimelineGroupingService> timelineGroupingService;
        public ITimelineGroupingService TimelineGroupingService => timelineGroupingService.Value;

        private Lazy<ISetupAssistantService> setupAssistantService;
        public ISetupAssistantService SetupAssistantService => setupAssistantService.Value;

        private readonly Lazy<IFocusPresenceService> focusPresenceService;
        public IFocusPresenceService FocusPresenceService => focusPresenceService.Value;

        private readonly Lazy<IFocusWorkspaceService> focusWorkspaceService;
        public IFocusWorkspaceService FocusWorkspaceService => focusWorkspaceService.Value;

        private readonly Lazy<IFocusAppService> focusAppService;
        public IFocusAppService FocusAppService => focusAppService.Value;

        private readonly Lazy<ILaunchOnStartupService> launchOnStartupService;
        public ILaunchOnStartupService LaunchOnStartupService => launchOnStartupService.Value;

        #region platform specific dependencies

        /// <summary>
        /// Each of these runs when its Lazy is first forced. Those whose lazies are renewed (query
        /// factory, reminder, activity recording, idle detection, pomodoro, setup assistant) run
        /// again after a session change, so implementations must be able to build a fresh instance
        /// repeatedly.
        /// </summary>
        protected abstract IUpdateService CreateAppUpdateService();
        protected abstract IPlatformInfo CreatePlatformInfo();
        protected abstract ISchedulerProvider CreateSchedulerProvider();
        protected abstract IAccessRestrictionStorage CreateAccessRestrictionStorage();
        protected abstract IAnalyticsService CreateAnalyticsService();
        protected abstract INotificationService CreateNotificationService();
        protected abstract IDatabaseQueryFactory CreateDatabaseQueryFactory();
        protected abstract IAppDataSource CreateAppDataSource();
        protected abstract IErrorHandlingService CreateErrorHandlingService();
        /// <summary>
        /// Receives false from the constructor and from logout, and true from the login path.
        /// </summary>
        protected abstract IReminderService CreateReminderService(bool isLoggedIn);
        protected abstract ITimelineRecordingService CreateActivityRecordingService();
        protected abstract IIdleDetectionService CreateIdleDetectionService();
        protected abstract IShutdownDetectionService CreateShutdownDetectionService();
        protected abstract IHotKeyService CreateHotKeyService();
        protected abstract IForegroundWindowInfoProvider CreateForegroundWindowInfoProvider();
        protected abstract IDesktopShortcutsService CreateDesktopShortcutsService();
        protected abstract IDataProtectionService CreateDataProtectionService();
        protected abstract IPomodoroTimerService CreatePomodoroTimerService();
        protected abstract ISoundPlayerService CreateSoundPlayerService();
        protected abstract IOnboardingNavigation CreateOnboardingNavigation();
        protected abstract ISetupAssistantService CreateSetupAssistantService();

        #endregion platform specific dependencies

        /// <summary>
        /// Virtual and abstract factories are called from here, before a derived constructor's body
        /// runs, so overrides that are forced here must not rely on fields the subclass sets in its
        /// own constructor.
        /// </summary>
        protected DependencyContainer(ApiEnvironment apiEnvironment, UserAgent userAgent)
        {
            this.userAgent = userAgent;

            // Created eagerly rather than lazily because the log is written on the next lines and
            // is needed by the user access manager and the API factories.
            PathProvider = new PathProvider();
            Log = new Logger(PathProvider.ApplicationExecutablePath);
            Log.Info($"Initializing Dependency container.");

            ApiEnvironment = apiEnvironment;

            // Only wrappers are built here; none of the factory methods runs until its property or
            // field Value is first read.
            apiFactory = new Lazy<IApiFactory>(CreateApiFactory);
            syncManager = new Lazy<ISyncManager>(CreateSyncManager);
            timeService = new Lazy<ITimeService>(CreateTimeService);
            platformInfo = new Lazy<IPlatformInfo>(CreatePlatformInfo);
            schedulerProvider = new Lazy<ISchedulerProvider>(CreateSchedulerProvider);
            accessRestrictionsStorage = new Lazy<IAccessRestrictionStorage>(CreateAccessRestrictionStorage);
            analyticsService = new Lazy<IAnalyticsService>(CreateAnalyticsService);
            notificationService = new Lazy<INotificationService>(CreateNotificationService);
            setupAssistantService = new Lazy<ISetupAssistantService>(CreateSetupAssistantService);
            databaseQueryFactory = new Lazy<IDatabaseQueryFactory>(CreateDatabaseQueryFactory);
            appDataSource = new Lazy<IAppDataSource>(CreateAppDataSource);
            errorHandlingService = new Lazy<IErrorHandlingService>(CreateErrorHandlingService);
            externalCalendarErrorHandlingService = new Lazy<IExternalCalendarErrorHandlingService>(
                CreateExternalCalendarErrorHandlingService);
            syncErrorHandlingService = new Lazy<ISyncErrorHandlingService>(CreateSyncErrorHandlingService);
            interactorFactory = new Lazy<IInteractorFactory>(CreateInteractorFactory);
            dataChangeNotificationsService = new Lazy<IDataChangeNotificationService>(CreateDataChangeService);
            httpClientProvider = new Lazy<HttpClientProvider>(CreateHttpClientProvider);
            appUpdateService = new Lazy<IUpdateService>(CreateAppUpdateService);
            // The lambda fixes the logged-out flag, since a method group can't carry the argument.
            reminderService = new Lazy<IReminderService>(() => CreateReminderService(false));
            activityRecording = new Lazy<ITimelineRecordingService>(CreateActivityRecordingService);
            idleDetectionService = new Lazy<IIdleDetectionService>(CreateIdleDetectionService);
            idleNotification = new Lazy<IIdleNotificationService>(CreateIdleNotificationService);
            localSettingsStorage = new Lazy<ILocalSettings>(CreateLocalSettingsStorage);
            installationId = new Lazy<string>(CreateInstallationProvider);
            loginAnalyticsWithStorage = new Lazy<ILoginAnalyticsWithStorage>(CreateLoginAnalyticsWithStorage);
            shutdownDetectionService = new Lazy<IShutdownDetectionService>(CreateShutdownDetectionService);
            hotKeyService = new Lazy<IHotKeyService>(CreateHotKeyService);

            unauthenticatedWeldezaApiProvider = new Lazy<IUnauthenticatedWeldezaApiProvider>(CreateUnauthenticatedWeldezaApiProvider);

            pomodoroTimerService = new Lazy<IPomodoroTimerService>(CreatePomodoroTimerService);

            newsService = new Lazy<INewsService>(CreateNewsService);
            autotrackingService = new Lazy<IAutotrackingService>(CreateAutotrackingService);
            autotrackingRuleViewModelFactory = new Lazy<IAutotrackingRuleViewModelFactory>(CreateAutotrackingRuleViewModelFactory);
            foregroundWindowInfoProvider = new Lazy<IForegroundWindowInfoProvider>(CreateForegroundWindowInfoProvider);
            newsApi = new Lazy<INewsApi>(CreateNewsApi);
            onboardingService = new Lazy<IOnboardingService>(CreateOnboardingService);
            onboardingNavigation = new Lazy<IOnboardingNavigation>(CreateOnboardingNavigation);
            fileSystem = new Lazy<IFileSystem>(CreateFileSystem);
            desktopShortcutsService = new Lazy<IDesktopShortcutsService>(CreateDesktopShortcutsService);
            timeEntrySuggestionsService = new Lazy<ITimeEntrySuggestionsService>(CreateTimeEntrySuggestionsService);
            abTestingService = new Lazy<IAbTestingService>(CreateAbTestingService);
            dataProtectionService = new Lazy<IDataProtectionService>(CreateDataProtectionService);
            soundPlayerService = new Lazy<ISoundPlayerService>(CreateSoundPlayerService);
            timelineGroupingService = new Lazy<ITimelineGroupingService>(CreateTimelineGroupingService);
            focusPresenceService = new Lazy<IFocusPresenceService>(CreateFocusPresenceService);
            focusWorkspaceService = new Lazy<IFocusWorkspaceService>(CreateFocusWorkspaceService);
            focusAppService = new Lazy<IFocusAppService>(CreateFocusAppService);
            launchOnStartupService = new Lazy<ILaunchOnStartupService>(CreateLaunchOnStartupService);

            //Both API and InteractorFactory have a dependency on each other.
            //One of these has to be lazy.
            api = apiFactory.Select(factory => factory.CreateApiWith(Credentials.None, Log, timeService.Value));
            // The as cast gives null rather than throwing when the API doesn't implement
            // IApiServiceLevelProvider.
            apiLimiter = new Lazy<IApiLimiter>(() => new ApiLimiter(api.Value as IApiServiceLevelProvider, timeService.Value));

            // Reading AnalyticsService, DatabaseQueryFactory, AppDataSource and
            // DataProtectionService forces their factories now, during construction. apiFactory,
            // timeService and the unauthenticated provider are passed as Lazy instead. Forcing
            // apiFactory here would run CreateHttpClientProvider, which reads UserAccessManager
            // while it is still null.
            UserAccessManager = new UserAccessManager(apiFactory, timeService, unauthenticatedWeldezaApiProvider, AnalyticsService,
                DatabaseQueryFactory, AppDataSource, DataProtectionService, Log);

            // Every login replaces the session lazies with instances built for the logged-in user.
            UserAccessManager.UserLoggedIn
                .Subscribe(RecreateLazyDependenciesForLogin);

            // The logout payload is ignored; only the fact that a logout happened matters.
            UserAccessManager.UserLoggedOut
                .Subscribe(_ => RecreateLazyDependenciesForLogout());
        }

        /// <summary>
        /// Reads InteractorFactory, so the interactor factory must receive this service as a Lazy
        /// rather than as a Value, otherwise each factory would wait on the other.
        /// </summary>
        protected virtual IIdleNotificationService CreateIdleNotificationService()
            => new IdleNotificationService(InteractorFactory, IdleDetectionService, TimeService, SchedulerProvider);

        /// <summary>
        /// Forces the scheduler provider, so CreateSchedulerProvider must not read TimeService.
        /// </summary>
        protected virtual ITimeService CreateTimeService()
            => new TimeService(SchedulerProvider.DefaultScheduler);

        /// <summary>
        /// Reading HttpClientProvider here chains into CreateHttpClientProvider, which needs
        /// UserAccessManager and LocalSettings. LocalSettings.Proxy is read once, when this factory
        /// is built, and apiFactory is never replaced.
        /// </summary>
        protected virtual IApiFactory CreateApiFactory()
            => new ApiFactory(ApiEnvironment, userAgent, HttpClientProvider, LocalSettings.Proxy,
                InstallationId, PlatformInfo);

        /// <summary>
        /// The handling service is readonly, so one instance outlives every session and is handed
        /// each new SyncManager in turn.
        /// </summary>
        protected virtual ISyncErrorHandlingService CreateSyncErrorHandlingService()
            => new SyncErrorHandlingService(ErrorHandlingService);

        protected virtual IExternalCalendarErrorHandlingService CreateExternalCalendarErrorHandlingService()
            => new ExternalCalendarErrorHandlingService();
        /// <summary>
        /// Built from the environment alone, with no credentials or user agent.
        /// </summary>
        protected virtual INewsApi CreateNewsApi()
            => INewsApi.Create(ApiEnvironment);

        /// <summary>
        /// Readonly, so it is built once and keeps whichever InteractorFactory and LocalSettings
        /// were current at its first access.
        /// </summary>
        protected virtual INewsService CreateNewsService()
            => new NewsService(InteractorFactory, NewsApi, TimeService, AppDataSource,
                LocalSettings, PlatformInfo);

        protected virtual ISyncManager CreateSyncManager()
        {
            // apiLimiter.Value forces the current api, and through the default API path the API
            // factory and the time service.
            var syncManager = new SyncManager(
                apiLimiter.Value,
                AnalyticsService,
                InteractorFactory,
                SchedulerProvider
            );

            // Registration happens before the instance is returned, so the first caller of
            // SyncManager already gets a manager whose errors are handled. Each session's new
            // manager is registered again.
            SyncErrorHandlingService.HandleErrorsOf(syncManager);

            return syncManager;
        }

        /// <summary>
        /// Recreated on login and logout, so each session gets a new instance.
        /// </summary>
        protected virtual IDataChangeNotificationService CreateDataChangeService()
            => new DataChangeNotificationService();

        /// <summary>
        /// Needs UserAccessManager to be assigned, which holds only once the constructor has passed
        /// its UserAccessManager assignment.
        /// </summary>
        protected virtual HttpClientProvider CreateHttpClientProvider()
            => new HttpClientProvider(UserAccessManager, AnalyticsService, LocalSettings.Proxy, userAgent);

        /// <summary>
        /// Reads the app data source, whose user settings cache is cleared on every session change
        /// before this Lazy is renewed.
        /// </summary>
        protected virtual ILocalSettings CreateLocalSettingsStorage()
            => new LocalSettings(AppDataSource);

        protected virtual string CreateInstallationProvider()
            => AppDataSource.EnsureInstallationIdInitialized();

        protected virtual ILoginAnalyticsWithStorage CreateLoginAnalyticsWithStorage()
            => new LoginAnalyticsWithStorage(AppDataSource, AnalyticsService);

        protected virtual IOnboardingService CreateOnboardingService()
            => new DisabledOnboardingService();

        /// <summary>
        /// The calendar provider comes first and the shared provider second. Both get the
        /// InteractorFactory current when this service is first built, and this service is renewed
        /// only on login.
        /// </summary>
        protected virtual ITimeEntrySuggestionsService CreateTimeEntrySuggestionsService()
            => new TimeEntrySuggestionsService(new ITimeEntrySuggestionsProvider []
            {
                new CalendarTimeEntrySuggestionsProvider(
                    SuggestionsThresholds.Default,
                    InteractorFactory,
                    SchedulerProvider,
                    TimeService),
                new SharedTimeEntrySuggestionsProvider(
                    InteractorFactory)
            });

        /// <summary>
        /// What the pomodoro timer service starts for a focus session: an empty entry in the
        /// default workspace.
        /// </summary>
        protected async Task StartPomodoroTimeEntry()
        {
            // Workspace lookup must finish first, because the new entry needs the default
            // workspace's id.
            var workspace = await InteractorFactory.Workspaces.GetDefault().Execute();
            // Empty description, starting at the time service's current time.
            var timeEntry = CreateTimeEntryDto.From(workspace.Id, "", TimeService.CurrentDateTime);
            // The pomodoro origin tag marks entries started by the timer rather than by the user.
            await InteractorFactory.TimeEntries.Create(timeEntry, TimeEntryStartOrigin.PomodoroService).Execute();
        }

        /// <summary>
        /// Forces api, notificationService, platformInfo, schedulerProvider and several properties,
        /// but hands over syncManager, reminderService, idleNotification, pomodoroTimerService,
        /// autotrackingService, fileSystem, timeEntrySuggestionsService and setupAssistantService
        /// as Lazy. Several of those read InteractorFactory in their own factories, and forcing
        /// them here would read a Lazy from inside its own factory, which Lazy&lt;T&gt; rejects
        /// with InvalidOperationException. The lazies passed are the ones in the fields when this
        /// runs, so a renewed interactor factory receives the renewed lazies.
        /// </summary>
        protected virtual IInteractorFactory CreateInteractorFactory()
            => new InteractorFactory(
                Log,
                DatabaseQueryFactory,
                syncManager,
                api.Value,
                DataChangeNotificationsService,
                AppDataSource,
                AnalyticsService,
                notificationService.Value,
                UserAccessManager,
                AccessRestrictionStorage,
                TimeService,
                reminderService,
                idleNotification,
                userAgent,
                platformInfo.Value,
                LocalSettings,
                ErrorHandlingService,
                ExternalCalendarErrorHandlingService,
                schedulerProvider.Value,
                pomodoroTimerService,
                autotrackingService,
                fileSystem,
                timeEntrySuggestionsService,
                setupAssistantService);

        protected virtual IAutotrackingService CreateAutotrackingService()
        {
            // Forces InteractorFactory, the foreground window provider and the pomodoro service,
            // so CreatePomodoroTimerService must not read AutotrackingService.
            var service = new AutotrackingService(
                InteractorFactory,
                DatabaseQueryFactory,
                SchedulerProvider,
                ForegroundWindowInfoProvider,
                TimeService,
                PomodoroTimerService,
                AnalyticsService);
            // Each session's service loads its rules and starts watching once, when it is built.
            _ = service.Initialize();
            return service;
        }

        protected virtual IFileSystem CreateFileSystem()
            => new FileSystem();

        protected virtual IAutotrackingRuleViewModelFactory CreateAutotrackingRuleViewModelFactory()
            => new AutotrackingRuleViewModelFactory(InteractorFactory);

        /// <summary>
        /// Not virtual, and always anonymous: it uses no credentials, whatever the session.
        /// </summary>
        protected IUnauthenticatedWeldezaApiProvider CreateUnauthenticatedWeldezaApiProvider()
        {
            var apiConfig = new ApiConfiguration(ApiEnvironment, Credentials.None, userAgent);
            return UnauthenticatedWeldezaApiFactory.With(apiConfig, HttpClientProvider);
        }

        /// <summary>
        /// Built once, with the InteractorFactory current at first access and a local experiments
        /// provider.
        /// </summary>
        protected virtual IAbTestingService CreateAbTestingService()
            => new GrowthBookAbTestingService(InteractorFactory, new GrowthBookLocalExperimentsProvider(), AnalyticsService);

        protected virtual ITimelineGroupingService CreateTimelineGroupingService()
            => new TimelineGroupingService();

        /// <summary>
        /// The presence and workspace services get UserAccessManager itself rather than session
        /// objects, so they are built once and never renewed.
        /// </summary>
        protected virtual IFocusPresenceService CreateFocusPresenceService()
            => new FocusPresenceService(UserAccessManager, ApiEnvironment, Log);

        protected virtual IFocusWorkspaceService CreateFocusWorkspaceService()
            => new FocusWorkspaceService(UserAccessManager, ApiEnvironment, Log);

        protected virtual IFocusAppService CreateFocusAppService()
            => new FocusAppService(Log);

        protected virtual ILaunchOnStartupService CreateLaunchOnStartupService()
            => new RegistryLaunchOnStartupService();

        /// <summary>
        /// Old services are disposed before the fields are replaced. Run afterwards, the dispose
        /// step would see the new, unforced lazies, and the previous session's instances would
        /// never be disposed.
        /// </summary>
        protected virtual void RecreateLazyDependenciesForLogin(LoggedInUser loggedInUser)
        {
            Log.Info("Recreating dependencies after login.");
            disposeRenewableDependencies();

            // The closure holds the logged-in user, and its Api is read on first access instead of
            // being built by the factory.
            api = new Lazy<IWeldezaApi>(() => loggedInUser.Api);
            // Runs immediately, not lazily, so no renewed service can read user settings cached
            // from before the login.
            AppDataSource.ClearUserSettingsCache();
            syncManager = new Lazy<ISyncManager>(CreateSyncManager);
            dataChangeNotificationsService = new Lazy<IDataChangeNotificationService>(CreateDataChangeService);
            databaseQueryFactory = new Lazy<IDatabaseQueryFactory>(CreateDatabaseQueryFactory);
            setupAssistantService = new Lazy<ISetupAssistantService>(CreateSetupAssistantService);
            reminderService = new Lazy<IReminderService>(() => CreateReminderService(true));
            // Recreated with the other session lazies so that, when forced, it captures the new
            // syncManager, reminder, idle notification, pomodoro, autotracking, suggestions and
            // setup assistant lazies.
            interactorFactory = new Lazy<IInteractorFactory>(CreateInteractorFactory);
            activityRecording = new Lazy<ITimelineRecordingService>(CreateActivityRecordingService);
            idleDetectionService = new Lazy<IIdleDetectionService>(CreateIdleDetectionService);
            idleNotification = new Lazy<IIdleNotificationService>(CreateIdleNotificationService);
            localSettingsStorage = new Lazy<ILocalSettings>(CreateLocalSettingsStorage);
            autotrackingService = new Lazy<IAutotrackingService>(CreateAutotrackingService);
            pomodoroTimerService = new Lazy<IPomodoroTimerService>(CreatePomodoroTimerService);
            onboardingService = new Lazy<IOnboardingService>(CreateOnboardingService);
            timeEntrySuggestionsService = new Lazy<ITimeEntrySuggestionsService>(CreateTimeEntrySuggestionsService);
            // A new limiter is needed because an already-forced one would keep wrapping the
            // previous session's API.
            apiLimiter = new Lazy<IApiLimiter>(() => new ApiLimiter(api.Value as IApiServiceLevelProvider, timeService.Value));
        }

        /// <summary>
        /// Renews fewer lazies than login: databaseQueryFactory, localSettingsStorage,
        /// onboardingService and timeEntrySuggestionsService are left as they were.
        /// </summary>
        protected virtual void RecreateLazyDependenciesForLogout()
        {
            Log.Info("Recreating dependencies after logout.");
            disposeRenewableDependencies();

            // Goes back to an anonymous API built by the same, never-replaced API factory.
            api = apiFactory.Select(factory => factory.CreateApiWith(Credentials.None, Log, timeService.Value));
            AppDataSource.ClearUserSettingsCache();
            syncManager = new Lazy<ISyncManager>(CreateSyncManager);
            dataChangeNotificationsService = new Lazy<IDataChangeNotificationService>(CreateDataChangeService);
            reminderService = new Lazy<IReminderService>(() => CreateReminderService(false));
            setupAssistantService = new Lazy<ISetupAssistantService>(CreateSetupAssistantService);
            activityRecording = new Lazy<ITimelineRecordingService>(CreateActivityRecordingService);
            idleDetectionService = new Lazy<IIdleDetectionService>(CreateIdleDetectionService);
            idleNotification = new Lazy<IIdleNotificationService>(CreateIdleNotificationService);
            autotrackingService = new Lazy<IAutotrackingService>(CreateAutotrackingService);
            interactorFactory = new Lazy<IInteractorFactory>(CreateInteractorFactory);
            pomodoroTimerService = new Lazy<IPomodoroTimerService>(CreatePomodoroTimerService);
            // Rebuilt so that its first use wraps the anonymous API set above.
            apiLimiter = new Lazy<IApiLimiter>(() => new ApiLimiter(api.Value as IApiServiceLevelProvider, timeService.Value));
        }

        /// <summary>
        /// Covers only the six services that may hold running work (reminders, activity recording,
        /// autotracking, pomodoro, idle detection, setup assistant). Each is handled through
        /// DisposeIfCreated on its Lazy, and the null-conditional skips any field that is null.
        /// </summary>
        private void disposeRenewableDependencies()
        {
            reminderService?.DisposeIfCreated();
            activityRecording?.DisposeIfCreated();
            autotrackingService?.DisposeIfCreated();
            pomodoroTimerService?.DisposeIfCreated();
            idleDetectionService?.DisposeIfCreated();
            setupAssistantService?.DisposeIfCreated();
        }
    }
}
