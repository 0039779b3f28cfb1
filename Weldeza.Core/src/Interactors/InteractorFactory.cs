/*
 * Builds interactor objects for many app domains and wires each with the shared services held by
 * one object. Every domain interface is implemented on this one class and exposed by a property
 * that returns this. Callers pick a domain view, then call a method that constructs a fresh
 * interactor on each call. Services held as Lazy are resolved only when a method that needs them
 * reads Value. Observing interactors get a slot from one InteractorStateManager, keyed by a name
 * or a name plus a parameter, so interactors built with equal keys share it.
 * RegisterShouldContinueWithoutArchivedProjectDialog must run before Continue for the delegate to
 * reach it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors.ExternalCalendar;
using Weldeza.Core.Interactors.Sync;
using Weldeza.Core.Interactors.DataManagement;
using Weldeza.Core.Interactors.Analytics;
using Weldeza.Core.Interactors.Autotracking;
using Weldeza.Core.Interactors.Entities;
using Weldeza.Core.Interactors.TimelineEvents;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Core.Interactors.Workspaces;
using Weldeza.Core.Interactors.AutoComplete;
using Weldeza.Core.Interactors.Favorites;
using Weldeza.Core.Interactors.Goals;
using Weldeza.Core.Interactors.Misc;
using Weldeza.Core.Interactors.Projects;
using Weldeza.Core.Interactors.TimeEntries;
using Weldeza.Core.Interactors.TimeEntrySuggestions;
using Weldeza.Core.Login;
using Weldeza.Core.Services;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Sync;
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Sync;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using PushRequest = Weldeza.Networking.Sync.Push.Request;
using Project = Weldeza.Shared.Models.Project;
using Feature = Weldeza.Shared.Models.Feature;
using UserAgent = Weldeza.Networking.Network.UserAgent;
using PullResponse = Weldeza.Networking.Sync.Pull.ResponseBuilder;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Core.Interactors
{
    /// <summary>
    /// Most members are explicit interface implementations, so they can only be called through an
    /// interface reference; the per-domain properties hand out that reference by returning this. No
    /// field here holds a built interactor, so each factory method returns a new object every time.
    /// Only the state slots from stateManager and the lazily built export/import factory persist
    /// across calls.
    /// </summary>
    public sealed class InteractorFactory : IInteractorFactory,
        IMiscInteractorFactory,
        ISyncInteractorFactory,
        IWorkspacesInteractorFactory,
        IClientsInteractorFactory,
        IProjectsInteractorFactory,
        ITasksInteractorFactory,
        ITagsInteractorFactory,
        ITimeZonesInteractorFactory,
        IPreferencesInteractorFactory,
        ITimeEntriesInteractorFactory,
        IUserInteractorFactory,
        IRemindersInteractorFactory,
        IDropDownsInteractorFactory,
        ITimelineEventsInteractorFactory,
        ILocalSettingsInteractorFactory,
        IAnalyticsInteractorFactory,
        IPomodoroInteractorFactory,
        IAutotrackingInteractorFactory,
        IFavoritesInteractorFactory,
        IDataManagementInteractorFactory,
        IExternalCalendarInteractorFactory,
        ITimeEntrySuggestionsInteractorFactory,
        ITimeEntrySharingInteractorFactory,
        IGoalsInteractorFactory
    {
        /// <summary>
        /// Handed to nearly every interactor built here. Only Preferences.Get reads from it
        /// directly rather than passing it on.
        /// </summary>
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        /// <summary>
        /// The Lazy is read through Value at the moment a method builds an interactor that needs
        /// the sync manager. Creating this factory therefore does not create the sync manager.
        /// Later reads of Value return the same instance.
        /// </summary>
        private readonly Lazy<ISyncManager> syncManager;
        private readonly IWeldezaApi api;
        private readonly UserAgent userAgent;
        private readonly IPlatformInfo platformInfo;
        private readonly ILocalSettings localSettings;
        private readonly IDataChangeNotificationService dataChangeNotificationService;
        private readonly IAppDataSource appDataSource;
        private readonly INotificationService notificationService;
        private readonly IAnalyticsService analyticsService;
        private readonly IUserAccessManager userAccessManager;
        private readonly IAccessRestrictionStorage accessRestrictionStorage;
        private readonly ITimeService timeService;
        /// <summary>
        /// Like syncManager, these Lazy services are created on the first Value read inside a
        /// factory method, so a domain whose methods are never called never forces them into
        /// existence.
        /// </summary>
        private readonly Lazy<IReminderService> reminderService;
        private readonly Lazy<IIdleNotificationService> idleNotificationService;
        private readonly IErrorHandlingService errorHandlingService;
        private readonly IExternalCalendarErrorHandlingService externalCalendarErrorHandlingService;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly Lazy<IPomodoroTimerService> pomodoroTimerService;
        private readonly Lazy<IAutotrackingService> autotrackingService;
        /// <summary>
        /// Read only by createExportImportServiceFactory, so the file system is resolved together
        /// with the export/import factory and at no other point.
        /// </summary>
        private readonly Lazy<IFileSystem> fileSystem;
        /// <summary>
        /// This field is not injected. The constructor wraps createExportImportServiceFactory in
        /// this Lazy, so the service factory is built on the first Export or Import call and reused
        /// by every later one.
        /// </summary>
        private readonly Lazy<IExportImportServiceFactory> exportImportServiceFactory;
        private readonly Lazy<ITimeEntrySuggestionsService> timeEntrySuggestionService;
        private readonly Lazy<ISetupAssistantService> setupAssistantService;
        private readonly ILog log;

        /// <summary>
        /// Created in the constructor with a buffer size of one. Each new subscriber therefore
        /// receives the most recently pushed id at once, if there is one, but no earlier ids.
        /// </summary>
        public ReplaySubject<long> CurrentWorkspaceId { get; }

        /// <summary>
        /// There is one state manager per factory instance, so UseState slots are shared only among
        /// interactors built by this instance. Every key passed below is either an interactor name
        /// or a tuple of that name and the single argument that must yield a separate stream:
        /// includeContext, feature, onlyAccessible or workspaceId.
        /// </summary>
        private readonly InteractorStateManager stateManager = new InteractorStateManager();

        /// <summary>
        /// The constructor only stores dependencies and creates two objects. It reads no Lazy
        /// Value, so none of the lazily supplied services is instantiated here.
        /// </summary>
        public InteractorFactory(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            Lazy<ISyncManager> syncManager,
            IWeldezaApi api,
            IDataChangeNotificationService dataChangeNotificationService,
            IAppDataSource appDataSource,
            IAnalyticsService analyticsService,
            INotificationService notificationService,
            IUserAccessManager userAccessManager,
            IAccessRestrictionStorage accessRestrictionStorage,
            ITimeService timeService,
            Lazy<IReminderService> reminderService,
            Lazy<IIdleNotificationService> idleNotificationService,
            UserAgent userAgent,
            IPlatformInfo platformInfo,
            ILocalSettings localSettings,
            IErrorHandlingService errorHandlingService,
            IExternalCalendarErrorHandlingService externalCalendarErrorHandlingService,
            ISchedulerProvider schedulerProvider,
            Lazy<IPomodoroTimerService> pomodoroTimerService,
            Lazy<IAutotrackingService> autotrackingService,
            Lazy<IFileSystem> fileSystem,
            Lazy<ITimeEntrySuggestionsService> timeEntrySuggestionService,
            Lazy<ISetupAssistantService> setupAssistantService)
        {
            this.log = log;
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.api = api;
            this.dataChangeNotificationService = dataChangeNotificationService;
            this.appDataSource = appDataSource;
            this.analyticsService = analyticsService;
            this.notificationService = notificationService;
            this.userAccessManager = userAccessManager;
            this.accessRestrictionStorage = accessRestrictionStorage;
            this.timeService = timeService;
            this.userAgent = userAgent;
            this.platformInfo = platformInfo;
            this.localSettings = localSettings;
            this.reminderService = reminderService;
            this.idleNotificationService = idleNotificationService;
            this.errorHandlingService = errorHandlingService;
            this.externalCalendarErrorHandlingService = externalCalendarErrorHandlingService;
            this.schedulerProvider = schedulerProvider;
            this.pomodoroTimerService = pomodoroTimerService;
            this.autotrackingService = autotrackingService;
            this.fileSystem = fileSystem;
            this.timeEntrySuggestionService = timeEntrySuggestionService;
            this.setupAssistantService = setupAssistantService;
            // A field initializer cannot call the instance method
            // createExportImportServiceFactory, so this Lazy is set up here. Passing the method
            // group defers its call, and with it the reads of fileSystem.Value and
            // autotrackingService.Value, until exportImportServiceFactory.Value is first read.
            exportImportServiceFactory = new Lazy<IExportImportServiceFactory>(createExportImportServiceFactory);
            CurrentWorkspaceId = new ReplaySubject<long>(1);
        }

        /// <summary>
        /// Takes its workspace and preference access from this instance's Workspaces and
        /// Preferences views. It runs at most once, through the Lazy above, and resolves the file
        /// system and autotracking services when it does.
        /// </summary>
        private IExportImportServiceFactory createExportImportServiceFactory()
            => new ExportImportServiceFactory(
                localSettings,
                databaseQueryFactory,
                Workspaces,
                Preferences,
                fileSystem.Value,
                autotrackingService.Value);

        /// <summary>
        /// This field stays null until the register method runs. Continue passes along whatever the
        /// field holds at the moment Continue is called, so a dialog registered afterwards does not
        /// reach interactors built earlier.
        /// </summary>
        private Func<IObservable<bool?>> shouldContinueWithoutArchivedProjectDialog;
        /// <summary>
        /// Each call replaces the previous delegate. Interactors already constructed keep the
        /// reference they were given.
        /// </summary>
        public void RegisterShouldContinueWithoutArchivedProjectDialog(Func<IObservable<bool?>> shouldContinueWithoutArchivedProjectDialog)
        {
            this.shouldContinueWithoutArchivedProjectDialog = shouldContinueWithoutArchivedProjectDialog;
        }

        /// <summary>
        /// Returns this instance typed as the analytics interface, which is how callers reach the
        /// explicit implementations in this group. Every domain property below works the same way.
        /// </summary>
        public IAnalyticsInteractorFactory Analytics => this;

        /// <summary>
        /// A new interactor is built for each message. The message object and the PostHog client
        /// are both taken from api when this method runs.
        /// </summary>
        IInteractor<Task> IAnalyticsInteractorFactory.SendPostHogMessage(PostHogEvent postHogMessage)
            => new SendPostHogMessageInteractor(
                log,
                api.PostHog,
                databaseQueryFactory,
                postHogMessage);

        /// <summary>
        /// No scheduler is passed in, so this starter relies on schedulerProvider. That differs
        /// from the sync and timeline starters, whose callers supply the scheduler.
        /// </summary>
        IInteractor<IDisposable> IAnalyticsInteractorFactory.StartPeriodicPostHogAnalyticsFlush()
            => new StartPeriodicPostHogAnalyticsFlushInteractor(
                log,
                api.PostHog,
                databaseQueryFactory,
                schedulerProvider);

        /// <summary>
        /// Receives the Preferences view of this factory and reads autotrackingService.Value as an
        /// argument, so building this interactor forces the autotracking service to exist.
        /// </summary>
        IInteractor<IDisposable> IAnalyticsInteractorFactory.StartPeriodicSettingsSnapshot()
            => new StartPeriodicSettingsSnapshotInteractor(
                log,
                localSettings,
                Preferences,
                analyticsService,
                schedulerProvider,
                autotrackingService.Value);

        IInteractor<IDisposable> IAnalyticsInteractorFactory.StartPeriodicUptime()
            => new StartPeriodicUptimeInteractor(
                log, localSettings, analyticsService, schedulerProvider);

        IInteractor<IDisposable> IAnalyticsInteractorFactory.StartPeriodicMemoryUsage()
            => new StartPeriodicMemoryUsageInteractor(
                log,
                localSettings,
                databaseQueryFactory,
                analyticsService,
                schedulerProvider);

        public IMiscInteractorFactory Misc => this;

        /// <summary>
        /// The four authenticated link methods differ only in the WebAppDestination passed, and
        /// each yields a Task of the link string.
        /// </summary>
        IInteractor<Task<string>> IMiscInteractorFactory.GetAuthenticatedReportsLink(ExternalLinkElement externalLinkElement)
            => new GetAuthenticatedWebappLinkInteractor(log, api.WebApp, analyticsService, WebAppDestination.Reports, externalLinkElement);

        IInteractor<Task<string>> IMiscInteractorFactory.GetAuthenticatedAccountLink(ExternalLinkElement externalLinkElement)
            => new GetAuthenticatedWebappLinkInteractor(log, api.WebApp, analyticsService, WebAppDestination.Account, externalLinkElement);

        IInteractor<Task<string>> IMiscInteractorFactory.GetAuthenticatedProjectsLink(ExternalLinkElement externalLinkElement)
            => new GetAuthenticatedWebappLinkInteractor(log, api.WebApp, analyticsService, WebAppDestination.Projects, externalLinkElement);

        IInteractor<Task<string>> IMiscInteractorFactory.GetAuthenticatedTimerLink(ExternalLinkElement externalLinkElement)
            => new GetAuthenticatedWebappLinkInteractor(log, api.WebApp, analyticsService, WebAppDestination.Timer, externalLinkElement);

        /// <summary>
        /// Unlike the authenticated links, this result is a plain string rather than a Task. The id
        /// sequences are passed as given, not copied or materialized, so a lazy sequence is
        /// enumerated whenever the interactor reads it.
        /// </summary>
        IInteractor<string> IMiscInteractorFactory.GetDetailedReportsLink(ExternalLinkElement externalLinkElement, long workspaceId, DateTime from, DateTime to, bool? billable, IEnumerable<long> projectsIds, IEnumerable<long> tagsIds)
            => new GetDetailsReportLinkInteractor(log, api.WebApp, analyticsService, externalLinkElement, workspaceId, from, to, billable, projectsIds, tagsIds);

        /// <summary>
        /// The CurrentTimeProvider lambda reads timeService.CurrentDateTime when it is invoked, not
        /// when this interactor is built. By contrast, userAgent.ToString() and
        /// platformInfo.ReleaseChannel are evaluated once, right here.
        /// </summary>
        IInteractor<Task<bool>> IMiscInteractorFactory.SendFeedback(string subject, string message, string[] filePaths)
            => new SendFeedbackInteractor(
                log,
                subject,
                message,
                filePaths,
                new CurrentTimeProvider(() => timeService.CurrentDateTime),
                databaseQueryFactory,
                api,
                platformInfo,
                userAgent.ToString(),
                platformInfo.ReleaseChannel,
                errorHandlingService);

        /// <summary>
        /// The lambda is handed over uncalled. Nothing touches the database while the interactor is
        /// built, and the count is taken when the interactor runs the query.
        /// </summary>
        IInteractor<Task<EntitiesCount>> IMiscInteractorFactory.GetUnsyncedEntities()
            => new ExecuteDatabaseQueryInteractor<Task<EntitiesCount>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetUnsyncedEntitiesCount());

        public ISyncInteractorFactory Sync => this;

        /// <summary>
        /// The sync methods through CleanUp return IErrorAwareSyncInteractor. The one exception is
        /// PreparePushRequest, which returns an ordinary interactor producing a PushRequest.
        /// </summary>
        IErrorAwareSyncInteractor ISyncInteractorFactory.ResolveOutstandingPushRequest()
            => new ResolveOutstandingPushRequestInteractor(
                log,
                databaseQueryFactory,
                analyticsService,
                api.SyncApi,
                appDataSource);

        IErrorAwareSyncInteractor ISyncInteractorFactory.Pull()
            => new PullDataInteractor(
                log,
                databaseQueryFactory,
                api.SyncApi,
                appDataSource,
                analyticsService);

        IInteractor<Task<PushRequest>> ISyncInteractorFactory.PreparePushRequest()
            => new PreparePushRequestInteractor(
                log,
                userAgent.ToString(),
                databaseQueryFactory);

        /// <summary>
        /// Push receives this factory as an argument, so it can build further interactors from the
        /// same dependencies this instance holds.
        /// </summary>
        IErrorAwareSyncInteractor ISyncInteractorFactory.Push()
            => new PushDataInteractor(
                log,
                databaseQueryFactory,
                analyticsService,
                this,
                api.SyncApi,
                appDataSource);

        IErrorAwareSyncInteractor ISyncInteractorFactory.CleanUp()
            => new CleanUpInteractor(
                log,
                databaseQueryFactory);

        /// <summary>
        /// The caller chooses the scheduler. syncManager is resolved when this interactor is built,
        /// not when the periodic work first fires.
        /// </summary>
        IInteractor<IDisposable> ISyncInteractorFactory.StartPeriodicSync(IScheduler scheduler)
            => new StartPeriodicSyncInteractor(
                log,
                syncManager.Value,
                scheduler);

        IInteractor<IObservable<Unit>> ISyncInteractorFactory.TriggerFullSync()
            => new TriggerFullSyncInteractor(
                log,
                syncManager.Value,
                this);

        /// <summary>
        /// Gets this factory plus the WebSocket API taken from api when this method runs.
        /// </summary>
        IInteractor<IObservable<ISyncJob>> ISyncInteractorFactory.ObserveWebSocketMessages()
            => new ObserveWebSocketMessagesInteractor(
                log,
                api.WebSocketApi,
                this,
                analyticsService);

        /// <summary>
        /// The lambda defers reading api.WebSocketApi.Reconnected until the function interactor
        /// invokes it, so the stream returned is whatever the WebSocket API exposes at that moment.
        /// ObserveWebSocketErrors below follows the same pattern.
        /// </summary>
        IInteractor<IObservable<Unit>> ISyncInteractorFactory.ObserveWebSocketReconnection()
            => new FunctionInteractor<IObservable<Unit>>(
                log,
                () => api.WebSocketApi.Reconnected);

        IInteractor<IObservable<WebSocketError>> ISyncInteractorFactory.ObserveWebSocketErrors()
            => new FunctionInteractor<IObservable<WebSocketError>>(
                log,
                () => api.WebSocketApi.Errors);

        /// <summary>
        /// The incoming message is captured per call, so each WebSocket message gets its own
        /// resolving interactor.
        /// </summary>
        IErrorAwareSyncInteractor ISyncInteractorFactory.ResolveWebSocketMessage(PullResponse message)
            => new ResolveWebSocketMessageInteractor(log, databaseQueryFactory, message, appDataSource);

        IInteractor<IObservable<bool>> ISyncInteractorFactory.ObserveIfInitialSyncIsRunning()
           => new ObserveIfInitialSyncIsRunningInteractor(
               log,
               appDataSource,
               syncManager.Value);

        public IClientsInteractorFactory Clients => this;

        /// <summary>
        /// As in every ExecuteDatabaseQueryInteractor method, the arguments are captured by the
        /// lambda and used only when the interactor executes it. No query runs while the interactor
        /// is being built.
        /// </summary>
        IInteractor<Task<Client>> IClientsInteractorFactory.GetById(long id, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<Client>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetById<Client>(id, type));

        /// <summary>
        /// Client, project and tag workspace listings all pass true as the third argument of
        /// GetEntitiesForWorkspace.
        /// </summary>
        IInteractor<Task<ImmutableList<Client>>> IClientsInteractorFactory.GetAllInWorkspace(long workspaceId, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<ImmutableList<Client>>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetEntitiesForWorkspace<Client>(workspaceId, type, true));

        IInteractor<Task<Client>> IClientsInteractorFactory.Create(CreateClientDto clientDto)
            => new CreateClientInteractor(log, databaseQueryFactory, analyticsService, syncManager.Value, clientDto);

        public IRemindersInteractorFactory Reminders => this;

        /// <summary>
        /// reminderService.Value is read eagerly as a constructor argument, so calling this method
        /// creates the reminder service.
        /// </summary>
        IInteractor<IObservable<DateTimeOffset>> IRemindersInteractorFactory.ObserveReminders()
            => new ObserveRemindersInteractor(log, reminderService.Value);

        /// <summary>
        /// Here the Lazy is dereferenced only inside the lambda. The idle notification service is
        /// therefore first created when the function interactor runs, not when this method returns.
        /// </summary>
        IInteractor<IObservable<IdleNotificationMessage>> IRemindersInteractorFactory.ObserveIdleNotifications()
            => new FunctionInteractor<IObservable<IdleNotificationMessage>>(
                log,
                () => idleNotificationService.Value.IdleDetected);

        public ITimelineEventsInteractorFactory TimelineEvents => this;

        /// <summary>
        /// The window runs from one day before to one day after the given DateTime, 48 hours in
        /// all. For example, noon on day D queries from noon on D-1 to noon on D+1. The
        /// DateTimeOffset constructor takes its offset from date.Kind: zero for Utc, and the local
        /// offset for Local or Unspecified.
        /// </summary>
        IInteractor<Task<IEnumerable<TimelineEvent>>> ITimelineEventsInteractorFactory.Get(DateTime date)
            => new ExecuteDatabaseQueryInteractor<Task<IEnumerable<TimelineEvent>>>(
               log,
               databaseQueryFactory,
               db => db.TimelineEvents.Get(new DateTimeOffset(date.AddDays(-1)), new DateTimeOffset(date.AddDays(1))));

        IInteractor<Task<IEnumerable<TimelineEvent>>> ITimelineEventsInteractorFactory.GetAll()
           => new ExecuteDatabaseQueryInteractor<Task<IEnumerable<TimelineEvent>>>(
               log,
               databaseQueryFactory,
               db => db.TimelineEvents.GetAll());

        IInteractor<Task<TimelineEvent>> ITimelineEventsInteractorFactory.Create(CreateTimelineEventDto timelineEvent)
            => new CreateTimelineEventInteractor(log, databaseQueryFactory, timelineEvent);

        IInteractor<IDisposable> ITimelineEventsInteractorFactory.StartPeriodicCleanup(IScheduler scheduler)
            => new StartPeriodicTimelineEventsCleanupInteractor(log, databaseQueryFactory, scheduler);

        /// <summary>
        /// The upload starter gets this factory, the full api object and the caller's scheduler.
        /// </summary>
        IInteractor<IDisposable> ITimelineEventsInteractorFactory.StartPeriodicUpload(IScheduler scheduler)
            => new StartPeriodicTimelineEventsUploadInteractor(
                log,
                this,
                analyticsService,
                databaseQueryFactory,
                appDataSource,
                api,
                scheduler);

        /// <summary>
        /// The outcome comes back as a Result holding either Unit or a
        /// DeleteAllTimelineDataFailure, so callers branch on the returned value.
        /// </summary>
        IInteractor<Task<Result<Unit, DeleteAllTimelineDataFailure>>> ITimelineEventsInteractorFactory.DeleteAll()
            => new DeleteAllTimelineDataInteractor(log, databaseQueryFactory, api);

        public ILocalSettingsInteractorFactory LocalSettings => this;

        /// <summary>
        /// Each local-settings method wraps one setting's ValueObservable in a FunctionInteractor.
        /// The setting property is read when the lambda runs.
        /// </summary>
        IInteractor<IObservable<SeenNewsSettings>> ILocalSettingsInteractorFactory.ObserveSeenNewsSettings()
            => new FunctionInteractor<IObservable<SeenNewsSettings>>(log, () => localSettings.SeenNews.ValueObservable());

        IInteractor<IObservable<bool>> ILocalSettingsInteractorFactory.ObserveAppsMenuHasBeenVisitedSettings()
            => new FunctionInteractor<IObservable<bool>>(log, () => localSettings.AppsMenuHasBeenVisited.ValueObservable());

        IInteractor<IObservable<bool>> ILocalSettingsInteractorFactory.ObserveInstallUpdatesAutomaticallySettings()
            => new FunctionInteractor<IObservable<bool>>(log, () => localSettings.InstallUpdatesAutomatically.ValueObservable());

        IInteractor<IObservable<SetupItemsStateSettings>> ILocalSettingsInteractorFactory.ObserveSetupItemsStateSettings()
            => new FunctionInteractor<IObservable<SetupItemsStateSettings>>(log, () => localSettings.SetupItemsState.ValueObservable());

        public IPomodoroInteractorFactory Pomodoro => this;

        /// <summary>
        /// As with idle notifications, pomodoroTimerService.Value is read inside the lambda. The
        /// time entry creators below read it eagerly instead, as a constructor argument.
        /// </summary>
        IInteractor<IObservable<PomodoroNotificationMessage>> IPomodoroInteractorFactory.Notification()
            => new FunctionInteractor<IObservable<PomodoroNotificationMessage>>(
                log,
               () => pomodoroTimerService.Value.Notification);

        public IPreferencesInteractorFactory Preferences => this;

        /// <summary>
        /// The state key is the interactor name alone, so every ObserveChanges call on this factory
        /// is given the same slot.
        /// </summary>
        IInteractor<IObservable<Preferences>> IPreferencesInteractorFactory.ObserveChanges()
            => new ObservePreferencesInteractor(
                log,
                stateManager.UseState<IObservable<Preferences>>(nameof(ObservePreferencesInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        IInteractor<Task<Preferences>> IPreferencesInteractorFactory.Update(EditPreferencesDto preferences)
            => new UpdatePreferencesInteractor(
                log,
                databaseQueryFactory,
                syncManager.Value,
                preferences);

        /// <summary>
        /// Unlike most reads, this skips ExecuteDatabaseQueryInteractor and calls
        /// databaseQueryFactory.Preferences directly inside the lambda. The query is built and
        /// executed only when the lambda runs.
        /// </summary>
        IInteractor<Task<Preferences>> IPreferencesInteractorFactory.Get()
            => new FunctionInteractor<Task<Preferences>>(
                log,
                () => databaseQueryFactory.Preferences.Get().Execute());

        public IProjectsInteractorFactory Projects => this;

        IInteractor<Task<Project>> IProjectsInteractorFactory.GetById(long id, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<Project>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetById<Project>(id, type));

        IInteractor<Task<ImmutableList<Project>>> IProjectsInteractorFactory.GetAllInWorkspace(long workspaceId, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<ImmutableList<Project>>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetEntitiesForWorkspace<Project>(workspaceId, type, true));

        /// <summary>
        /// Create and Update report failures as a Result with ProjectSaveFailure, whereas Archive
        /// and TogglePin return a plain Task.
        /// </summary>
        IInteractor<Task<Result<Project, ProjectSaveFailure>>> IProjectsInteractorFactory.Create(CreateProjectDto project)
            => new CreateProjectInteractor(log, databaseQueryFactory, analyticsService, syncManager.Value, project);

        IInteractor<Task<Result<Project, ProjectSaveFailure>>> IProjectsInteractorFactory.Update(UpdateProjectDto project)
            => new UpdateProjectInteractor(log, databaseQueryFactory, syncManager.Value, dataChangeNotificationService, project);

        IInteractor<Task> IProjectsInteractorFactory.Archive(long projectId)
            => new ArchiveProjectInteractor(log, databaseQueryFactory, syncManager.Value, projectId);

        IInteractor<Task> IProjectsInteractorFactory.TogglePin(long projectId)
            => new TogglePinProjectInteractor(log, databaseQueryFactory, syncManager.Value, analyticsService, projectId);

        /// <summary>
        /// The project id arrives as a function, not a value, so the interactor can get a different
        /// id each time it calls it. The long? return type allows the function to yield null.
        /// </summary>
        IInteractor<IObservable<Project>> IProjectsInteractorFactory.ObserveProject(Func<long?> getProjectId)
            => new ObserveProjectInteractor(log, databaseQueryFactory, dataChangeNotificationService, getProjectId);

        /// <summary>
        /// Keyed by name only, so all ObserveProjects calls on this factory share one slot.
        /// </summary>
        IInteractor<IObservable<ImmutableList<Project>>> IProjectsInteractorFactory.ObserveProjects()
            => new ObserveProjectsInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<Project>>>(nameof(ObserveProjectsInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        IInteractor<Task<bool>> IProjectsInteractorFactory.HasTasks(long projectId)
            => new ExecuteDatabaseQueryInteractor<Task<bool>>(
                log,
                databaseQueryFactory,
                db => db.Projects.HasTasks(projectId));

        public ITasksInteractorFactory Tasks => this;

        /// <summary>
        /// Task here is the model type. It is fully qualified because this file also imports
        /// System.Threading.Tasks.Task.
        /// </summary>
        IInteractor<Task<Weldeza.Shared.Models.Task>> ITasksInteractorFactory.GetById(long id, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<Weldeza.Shared.Models.Task>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetById<Weldeza.Shared.Models.Task>(id, type));

        public ITagsInteractorFactory Tags => this;

        IInteractor<Task<Tag>> ITagsInteractorFactory.Create(CreateTagDto tagDto)
            => new CreateTagInteractor(log, databaseQueryFactory, analyticsService, tagDto);

        /// <summary>
        /// Gets the Tags view, which is this instance, so the get-or-create interactor can call
        /// Create and the lookup methods on the same factory.
        /// </summary>
        IInteractor<Task<Tag>> ITagsInteractorFactory.GetOrCreate(CreateTagDto tagDto)
            => new GetOrCreateTagInteractor(log, Tags, tagDto);

        IInteractor<Task<Tag>> ITagsInteractorFactory.GetById(long id, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<Tag>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetById<Tag>(id, type));

        /// <summary>
        /// Unlike the other tag getters, this one accepts no id type and passes the enum's default
        /// value to GetMultipleByIds.
        /// </summary>
        IInteractor<Task<ImmutableList<Tag>>> ITagsInteractorFactory.GetMultipleByIds(long[] ids)
            => new ExecuteDatabaseQueryInteractor<Task<ImmutableList<Tag>>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetMultipleByIds<Tag>(ids, default(EntityIdType)));

        IInteractor<Task<ImmutableList<Tag>>> ITagsInteractorFactory.GetAllInWorkspace(long workspaceId, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<ImmutableList<Tag>>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetEntitiesForWorkspace<Tag>(workspaceId, type, true));

        /// <summary>
        /// Keyed by name only, so every tag observer built here uses one slot.
        /// </summary>
        IInteractor<IObservable<ImmutableList<Tag>>> ITagsInteractorFactory.ObserveTags()
            => new ObserveTagsInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<Tag>>>(nameof(ObserveTagsInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        public ITimeEntriesInteractorFactory TimeEntries => this;

        /// <summary>
        /// Resolves syncManager and pomodoroTimerService when the interactor is built.
        /// skipDefaultProjectCheck is forwarded unchanged.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.Create(
                CreateTimeEntryDto timeEntryDto,
                TimeEntryStartOrigin origin,
                bool skipDefaultProjectCheck)
            => new CreateTimeEntryInteractor(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                pomodoroTimerService.Value,
                timeEntryDto,
                origin,
                skipDefaultProjectCheck);

        /// <summary>
        /// This uses the same dependency set as Create; only the DTO type and the interactor class
        /// differ.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.CreateFromCli(
                CreateCliTimeEntryDto timeEntryDto,
                TimeEntryStartOrigin origin,
                bool skipDefaultProjectCheck)
            => new CreateCliTimeEntryInteractor(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                pomodoroTimerService.Value,
                timeEntryDto,
                origin,
                skipDefaultProjectCheck);

        /// <summary>
        /// This is the only method in the class that resolves setupAssistantService. Reading it
        /// here means every single-entry update creates that service.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.Update(
                UpdateTimeEntryDto timeEntryDto,
                TimeEntryChangeOrigin origin,
                TimeEntryChangeElement element,
                TimeEntryMode mode,
                bool forceSync)
            => new UpdateTimeEntryInteractor(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                setupAssistantService.Value,
                timeEntryDto,
                origin,
                element,
                mode,
                forceSync);

        /// <summary>
        /// Group updates return the list of entries involved and, unlike single updates, take no
        /// mode or forceSync argument.
        /// </summary>
        IInteractor<Task<IList<TimeEntry>>> ITimeEntriesInteractorFactory.UpdateGroup(
                UpdateTimeEntryGroupDto timeEntryGroupDto,
                TimeEntryChangeOrigin origin,
                TimeEntryChangeElement element)
            => new UpdateTimeEntryGroupInteractor(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                timeEntryGroupDto,
                origin,
                element);

        /// <summary>
        /// Gets only the query factory, with no sync manager or analytics, and forwards the
        /// nullable id unchanged.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.ApplyContext(long? timeEntryId, ITimeEntryContext timeEntryContext)
            => new ApplyTimeEntryContextInteractor(log, databaseQueryFactory, timeEntryId, timeEntryContext);

        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.StopRunningTimeEntry(TimeEntryStopOrigin origin, bool includeContext)
            => new StopRunningTimeEntryInteractor(log, databaseQueryFactory, syncManager.Value, analyticsService, origin, includeContext);

        /// <summary>
        /// The archived-project delegate is whatever was last registered, or null if nothing was
        /// registered before this call.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.Continue(long? timeEntryId, ContinueTimeEntryMode continueMode)
            => new ContinueTimeEntryInteractor(log, shouldContinueWithoutArchivedProjectDialog, databaseQueryFactory, syncManager.Value, analyticsService, pomodoroTimerService.Value, timeEntryId, continueMode);

        /// <summary>
        /// timeEntryDto.ContinueMode is read right here as a separate argument, so a null DTO
        /// throws a NullReferenceException when the interactor is built, before it ever runs.
        /// </summary>
        IInteractor<Task<TimeEntry>> ITimeEntriesInteractorFactory.ContinuePomodoro(ContinuePomodoroTimeEntryDto timeEntryDto)
            => new ContinuePomodoroTimeEntryInteractor(log, databaseQueryFactory, syncManager.Value, analyticsService, pomodoroTimerService.Value, timeEntryDto, timeEntryDto.ContinueMode);

        /// <summary>
        /// includeContext is part of the key, so the true and false variants each get their own
        /// slot.
        /// </summary>
        IInteractor<IObservable<IEnumerable<TimeEntry>>> ITimeEntriesInteractorFactory.ObserveAllTimeEntriesVisibleToUser(bool includeContext)
            => new ObserveAllTimeEntriesVisibleToUserInteractor(
                log,
                stateManager.UseState<IObservable<IEnumerable<TimeEntry>>>((nameof(ObserveAllTimeEntriesVisibleToUserInteractor), includeContext)),
                databaseQueryFactory,
                dataChangeNotificationService,
                includeContext);

        /// <summary>
        /// The nullable duration travels only inside the DeleteTimeEntryEvent built here. The same
        /// generic delete interactor serves favorites and goals, each with its own event object.
        /// </summary>
        IInteractor<Task> ITimeEntriesInteractorFactory.Delete(long[] ids, TimeEntryDeleteOrigin origin, long? duration, EntityIdType idType)
            => new DeleteEntitiesByIdsInteractor<TimeEntry>(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                ids,
                idType,
                new DeleteTimeEntryEvent(origin, duration));

        /// <summary>
        /// Split gets no query factory or sync manager of its own. Among its arguments, this
        /// factory is its only route to data access.
        /// </summary>
        IInteractor<Task> ITimeEntriesInteractorFactory.Split(SplitTimeEntryDto splitDto)
            => new SplitTimeEntryInteractor(log, this, analyticsService, splitDto);

        /// <summary>
        /// Keyed by name and includeContext, like the visible-entries observer above.
        /// </summary>
        IInteractor<IObservable<TimeEntry>> ITimeEntriesInteractorFactory.ObserveRunningTimeEntry(bool includeContext)
            => new ObserveRunningTimeEntryInteractor(
                log,
                stateManager.UseState<IObservable<TimeEntry>>((nameof(ObserveRunningTimeEntryInteractor), includeContext)),
                databaseQueryFactory,
                dataChangeNotificationService,
                includeContext);

        /// <summary>
        /// Completes at once with an empty sequence and touches no database or service.
        /// </summary>
        IInteractor<Task<IEnumerable<TimeEntry>>> ITimeEntriesInteractorFactory.GenerateDummy()
            => new FunctionInteractor<Task<IEnumerable<TimeEntry>>>(
                log,
                () => Task.FromResult(Enumerable.Empty<TimeEntry>()));

        public ITimeEntrySharingInteractorFactory TimeEntrySharing => this;

        /// <summary>
        /// Declared public rather than explicit, so it can be called directly on InteractorFactory
        /// as well as through TimeEntrySharing.
        /// </summary>
        public IInteractor<IObservable<ImmutableList<SharedTimeEntryInvitation>>> ObserveSharedTimeEntryInvitations()
        {
            const string useStateName = nameof(ObserveSharedTimeEntryInvitationsInteractor);

            return new ObserveSharedTimeEntryInvitationsInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<SharedTimeEntryInvitation>>>(useStateName),
                dataChangeNotificationService,
                databaseQueryFactory);
        }

        /// <summary>
        /// Also public. It passes this factory and the query factory, but no sync manager or
        /// analytics.
        /// </summary>
        public IInteractor<Task> EnsureAllInviteesExist()
            => new EnsureAllInviteesExistInteractor(
                log,
                this,
                databaseQueryFactory);

        public ITimeEntrySuggestionsInteractorFactory TimeEntrySuggestions => this;

        /// <summary>
        /// Keyed by name only, so all suggestion-response observers built here share one slot.
        /// </summary>
        IInteractor<IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>>> ITimeEntrySuggestionsInteractorFactory.ObserveCalendarTimeEntrySuggestionResponses()
        {
            const string useStateName = nameof(ObserveCalendarTimeEntrySuggestionResponseInteractor);

            return new ObserveCalendarTimeEntrySuggestionResponseInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>>>(useStateName),
                databaseQueryFactory,
                dataChangeNotificationService);
        }

        /// <summary>
        /// syncManager.Value is read as an argument, so recording a response resolves the sync
        /// manager when the interactor is built.
        /// </summary>
        IInteractor<Task> ITimeEntrySuggestionsInteractorFactory.SaveResponse(
            TimeEntrySuggestion timeEntrySuggestion,
            bool isAccepted) =>
            new SaveResponseForTimeEntrySuggestionInteractor(
                timeEntrySuggestion,
                isAccepted,
                log,
                databaseQueryFactory,
                analyticsService,
                syncManager.Value);

        #region Workspaces

        public IWorkspacesInteractorFactory Workspaces => this;

        /// <summary>
        /// onlyAccessible is captured by the lambda and only reaches Workspaces.Get when the query
        /// runs.
        /// </summary>
        IInteractor<Task<ImmutableList<Workspace>>> IWorkspacesInteractorFactory.Get(bool onlyAccessible)
            => new ExecuteDatabaseQueryInteractor<Task<ImmutableList<Workspace>>>(
                log,
                databaseQueryFactory,
                query => query.Workspaces.Get(onlyAccessible));

        IInteractor<Task<bool>> IWorkspacesInteractorFactory.IsFeaturePermissionAvailable(long workspaceId, Feature feature)
             => new ExecuteDatabaseQueryInteractor<Task<bool>>(
                 log,
                 databaseQueryFactory,
                 query => query.Workspaces.IsFeaturePermissionAvailable(workspaceId, feature));

        /// <summary>
        /// The feature is part of the key, so each Feature value keeps a separate slot, and repeat
        /// calls for the same feature share it.
        /// </summary>
        IInteractor<IObservable<HashSet<long>>> IWorkspacesInteractorFactory.ObserveWorkspacesWithFeature(
            Feature feature)
            => new ObserveWorkspacesWithFeatureInteractor(
                log,
                stateManager.UseState<IObservable<HashSet<long>>>(
                    (nameof(ObserveWorkspacesWithFeatureInteractor), feature)),
                databaseQueryFactory,
                dataChangeNotificationService,
                feature);

        IInteractor<Task<Workspace>> IWorkspacesInteractorFactory.GetDefault()
            => new ExecuteDatabaseQueryInteractor<Task<Workspace>>(
                log,
                databaseQueryFactory,
                query => query.Workspaces.GetDefault());

        /// <summary>
        /// Keyed by name only, so every default-workspace observer built here shares one slot.
        /// </summary>
        IInteractor<IObservable<long>> IWorkspacesInteractorFactory.ObserveDefaultWorkspaceId()
            => new ObserveDefaultWorkspaceIdInteractor(
                log,
                stateManager.UseState<IObservable<long>>(nameof(ObserveDefaultWorkspaceIdInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        /// <summary>
        /// onlyAccessible is part of the state key, so each flag value keeps its own stored
        /// stream, shared by later calls with the same flag.
        /// </summary>
        IInteractor<IObservable<ImmutableList<Workspace>>> IWorkspacesInteractorFactory.ObserveChanges(bool onlyAccessible)
            => new ObserveWorkspaceChangesInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<Workspace>>>((nameof(ObserveWorkspaceChangesInteractor), onlyAccessible)),
                databaseQueryFactory,
                dataChangeNotificationService,
                onlyAccessible);

        IInteractor<Task<Workspace>> IWorkspacesInteractorFactory.GetById(long workspaceId, EntityIdType type)
            => new ExecuteDatabaseQueryInteractor<Task<Workspace>>(
                log,
                databaseQueryFactory,
                db => db.Entities.GetById<Workspace>(workspaceId, type));

        /// <summary>
        /// The workspace id is part of the key, giving one slot per workspace id.
        /// </summary>
        IInteractor<IObservable<bool>> IWorkspacesInteractorFactory.ObserveHideStartAndEndTimesPreference(long workspaceId)
            => new ObserveHideStartAndEndTimesPreferenceInteractor(
                workspaceId,
                log,
                stateManager.UseState<IObservable<bool>>((nameof(ObserveHideStartAndEndTimesPreferenceInteractor), workspaceId)),
                databaseQueryFactory,
                dataChangeNotificationService);

        /// <summary>
        /// This interactor takes no state slot. Each call builds an independent interactor with its
        /// own workspace id, the full api and timeService.
        /// </summary>
        IInteractor<IObservable<WorkspaceUsersAndGroups>> IWorkspacesInteractorFactory.GetUsersAndGroupsInWorkspace(long workspaceId)
            => new GetWorkspaceUsersAndGroupsInteractor(log, workspaceId, timeService, databaseQueryFactory, api);

        /// <summary>
        /// The ReplaySubject comes from a state slot keyed by this interactor's name, not from the
        /// CurrentWorkspaceId property created in the constructor.
        /// </summary>
        IInteractor<ReplaySubject<long>> IWorkspacesInteractorFactory.ObserveCurrentWorkspaceId()
            => new ObserveCurrentWorkspaceIdInteractor(
                log,
                stateManager.UseState<ReplaySubject<long>>(nameof(ObserveCurrentWorkspaceIdInteractor)));

        #endregion

        #region Data Management

        public IDataManagementInteractorFactory DataManagement => this;

        /// <summary>
        /// Reading exportImportServiceFactory.Value here builds the service factory on first use,
        /// which also resolves the file system and autotracking services.
        /// </summary>
        IInteractor<Task<Result<Unit, ExportFailure>>> IDataManagementInteractorFactory.Export(string exportFileName, ExportOptions options)
            => new ExportInteractor(
                log,
                exportImportServiceFactory.Value,
                analyticsService,
                exportFileName,
                options);

        /// <summary>
        /// Import additionally resolves syncManager. workspaceLocalId is forwarded unchanged.
        /// </summary>
        IInteractor<Task<Result<Unit, ImportFailure>>> IDataManagementInteractorFactory.Import(string importFileName, long workspaceLocalId)
            => new ImportInteractor(
                log,
                exportImportServiceFactory.Value,
                analyticsService,
                syncManager.Value,
                importFileName,
                workspaceLocalId);

        #endregion

        #region DropDowns

        /// <summary>
        /// The property named AutoComplete hands out the drop-down interface. Search requests go to
        /// db.DropDowns when the query runs.
        /// </summary>
        public IDropDownsInteractorFactory AutoComplete => this;

        IInteractor<Task<IDropDownResults>> IDropDownsInteractorFactory.GetDropDownResults(IDropDownRequest request)
            => new ExecuteDatabaseQueryInteractor<Task<IDropDownResults>>(
                log,
                databaseQueryFactory,
                db => db.DropDowns.Search(request));

        #endregion

        public ITimeZonesInteractorFactory TimeZones => this;

        /// <summary>
        /// The result is synchronous: an ImmutableList rather than a Task or a stream. Its state
        /// slot holds that same list type.
        /// </summary>
        IInteractor<ImmutableList<string>> ITimeZonesInteractorFactory.GetSupportedTimezones()
            => new GetSupportedTimezonesInteractor(
                log,
                stateManager.UseState<ImmutableList<string>>(nameof(GetSupportedTimezonesInteractor)));

        #region Users

        public IUserInteractorFactory User => this;

        /// <summary>
        /// Logout receives the WebSocket and user APIs separately, plus notificationService, which
        /// no other method in this class uses.
        /// </summary>
        IInteractor<Task> IUserInteractorFactory.Logout(LogoutSource source, bool forceLogout)
            => new LogoutInteractor(log, syncManager.Value, api.WebSocketApi, api.User, databaseQueryFactory, notificationService, analyticsService, userAccessManager, source, forceLogout);

        IInteractor<IObservable<Weldeza.Shared.Models.User>> IUserInteractorFactory.ObserveChanges()
            => new ObserveUserInteractor(
                log,
                stateManager.UseState<IObservable<Weldeza.Shared.Models.User>>(nameof(ObserveUserInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        /// <summary>
        /// Returns AccessLevel synchronously, built from the restriction storage and the access
        /// manager.
        /// </summary>
        IInteractor<AccessLevel> IUserInteractorFactory.GetAccessLevel()
            => new GetUserAccessLevelInteractor(log, accessRestrictionStorage, userAccessManager);

        /// <summary>
        /// Yields Unit inside a Task, so callers get completion but no data back.
        /// </summary>
        IInteractor<Task<Unit>> IUserInteractorFactory.SetDefaultWorkspace(long workspaceId, EntityIdType idType)
            => new ExecuteDatabaseQueryInteractor<Task<Unit>>(
                log,
                databaseQueryFactory,
                db => db.User.SetDefaultWorkspace(workspaceId, idType));

        IInteractor<Task> IUserInteractorFactory.CloseAccount()
            => new CloseAccountInteractor(log, api, analyticsService);

        #endregion

        public IAutotrackingInteractorFactory Autotracking => this;

        /// <summary>
        /// autotrackingService.Value is read eagerly, so building this interactor creates the
        /// autotracking service.
        /// </summary>
        IInteractor<Task> IAutotrackingInteractorFactory.UpdateAutotrackingRules(IEnumerable<AutotrackingRule> rules) =>
    new UpdateAutotrackingRulesInteractor(log, autotrackingService.Value, databaseQueryFactory, rules);

        /// <summary>
        /// Adding a single rule passes this factory in place of the autotracking service itself.
        /// </summary>
        IInteractor<Task> IAutotrackingInteractorFactory.AddAutotrackingRule(AutotrackingRule rule) =>
            new AddAutotrackingRuleInteractor(log, this, databaseQueryFactory, rule);

        public IFavoritesInteractorFactory Favorites => this;

        IInteractor<IObservable<ImmutableList<Favorite>>> IFavoritesInteractorFactory.ObserveFavorites() =>
            new ObserveFavoritesInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<Favorite>>>(nameof(ObserveFavoritesInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        /// <summary>
        /// Failures come back as a Result with CreateFavoriteFailure rather than a bare Favorite.
        /// </summary>
        IInteractor<Task<Result<Favorite, CreateFavoriteFailure>>> IFavoritesInteractorFactory.Create(CreateFavoriteDto favoriteDto)
            => new CreateFavoriteInteractor(log, databaseQueryFactory, syncManager.Value, analyticsService, favoriteDto);

        IInteractor<Task> IFavoritesInteractorFactory.Delete(long[] ids, EntityIdType idType) =>
            new DeleteEntitiesByIdsInteractor<Favorite>(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                ids,
                idType,
                new FavoriteRemovedEvent()
            );

        public IGoalsInteractorFactory Goals => this;

        /// <summary>
        /// Keyed by name only, so all goal observers built here share one slot.
        /// </summary>
        IInteractor<IObservable<ImmutableList<Goal>>> IGoalsInteractorFactory.ObserveGoals() =>
            new ObserveGoalsInteractor(
                log,
                stateManager.UseState<IObservable<ImmutableList<Goal>>>(nameof(ObserveGoalsInteractor)),
                databaseQueryFactory,
                dataChangeNotificationService);

        IInteractor<Task<Goal>> IGoalsInteractorFactory.Create(CreateGoalDto goalDto)
            => new CreateGoalInteractor(log, databaseQueryFactory, syncManager.Value, analyticsService, goalDto);

        IInteractor<Task<Goal>> IGoalsInteractorFactory.Update(UpdateGoalDto goalDto)
            => new UpdateGoalInteractor(log, databaseQueryFactory, syncManager.Value, goalDto);

        /// <summary>
        /// Unlike time entry deletion, the event built here carries no caller data; its argument is
        /// a constant string.
        /// </summary>
        IInteractor<Task> IGoalsInteractorFactory.Delete(long[] ids, EntityIdType idType) =>
            new DeleteEntitiesByIdsInteractor<Goal>(
                log,
                databaseQueryFactory,
                syncManager.Value,
                analyticsService,
                ids,
                idType,
                new GoalRemovedEvent("windows")
            );

        IInteractor<Task> IGoalsInteractorFactory.AcknowledgeAchievedGoal(long goalId)
            => new AcknowledgeAchievedGoalInteractor(log, databaseQueryFactory, syncManager.Value, goalId);

        public IExternalCalendarInteractorFactory ExternalCalendar => this;

        IInteractor<Task<string>> IExternalCalendarInteractorFactory.GetAuthenticatedSettingsUrl() =>
            new GetExternalCalendarUrlInteractor(log, api);

        /// <summary>
        /// Both calendar observers are keyed by their own interactor names only, so each gets a
        /// single slot shared by every call.
        /// </summary>
        IInteractor<IObservable<ImmutableList<IExternalCalendarIntegration>>> IExternalCalendarInteractorFactory.ObserveExternalCalendarIntegrations() =>
            new ObserveExternalCalendarIntegrationsInteractor(log, stateManager.UseState<IObservable<ImmutableList<IExternalCalendarIntegration>>>(nameof(ObserveExternalCalendarIntegrationsInteractor)), databaseQueryFactory, dataChangeNotificationService);

        IInteractor<IObservable<ImmutableList<IExternalCalendarEvent>>> IExternalCalendarInteractorFactory.ObserveExternalCalendarEvents() =>
            new ObserveExternalCalendarEventsInteractor(log, stateManager.UseState<IObservable<ImmutableList<IExternalCalendarEvent>>>(nameof(ObserveExternalCalendarEventsInteractor)), databaseQueryFactory, dataChangeNotificationService);

        /// <summary>
        /// The scheduler is read from schedulerProvider.BackgroundScheduler when this interactor is
        /// built, so callers cannot choose it, unlike StartPeriodicSync.
        /// </summary>
        IInteractor<IDisposable> IExternalCalendarInteractorFactory.StartPeriodicPull() =>
            new StartPeriodicExternalCalendarPullInteractor(
                log,
                this,
                schedulerProvider.BackgroundScheduler);

        /// <summary>
        /// The DateTime slot is keyed by the interactor name only. Every pull built by this factory
        /// therefore shares one stored DateTime, whatever force flag it receives.
        /// </summary>
        IInteractor<Task> IExternalCalendarInteractorFactory.PullExternalCalendars(bool force) =>
            new PullExternalCalendarsInteractor(
                log,
                databaseQueryFactory,
                api,
                timeService,
                externalCalendarErrorHandlingService,
                analyticsService,
                stateManager.UseState<DateTime>(nameof(PullExternalCalendarsInteractor)),
                force
            );
    }
}
