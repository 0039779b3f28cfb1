/*
 * Builds the query objects that the storage layer runs against the Entity Framework database, one
 * new object per requested operation, grouped behind a set of per-area factory interfaces. A
 * single DatabaseQueryFactory instance implements all of those interfaces, and each area property
 * returns that same object typed as the matching interface. Every method calls createContext to
 * get a fresh DbQueryContext from the stored DbContext creator, scheduler and log. It then passes
 * that context, the call's arguments and, where a query takes them, the shared time provider or
 * analytics service into a new query instance. Across calls the factory keeps only the injected
 * services and the one DropDownCacheStore that every dropdown search reuses.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Sync;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.Storage.EntityFramework.Queries.Analytics;
using Weldeza.Storage.EntityFramework.Utilities;
using Weldeza.Storage.Queries;
using Favorite = Weldeza.Shared.Models.Favorite;
using Goal = Weldeza.Shared.Models.Goal;
using IFavoritesDatabaseQueryFactory = Weldeza.Storage.Queries.IFavoritesDatabaseQueryFactory;
using IGoalsDatabaseQueryFactory = Weldeza.Storage.Queries.IGoalsDatabaseQueryFactory;
using IProjectsDatabaseQueryFactory = Weldeza.Storage.Queries.IProjectsDatabaseQueryFactory;
using IQuery = Weldeza.Storage.Queries.IQuery;
using ITagsDatabaseQueryFactory = Weldeza.Storage.Queries.ITagsDatabaseQueryFactory;
using RelationalFeature = Weldeza.Shared.Models.Feature;
using TimelineEvent = Weldeza.Shared.Models.TimelineEvent;
using User = Weldeza.Shared.Models.User;
using Client = Weldeza.Shared.Models.Client;

namespace Weldeza.Storage.EntityFramework.Queries
{
    /// <summary>
    /// Every query method is an explicit interface implementation, so it can only be reached
    /// through an interface reference such as the area properties below. This also lets several
    /// interfaces each declare a Get, Create or Update with the same parameters but different
    /// return types without clashing. Being internal and sealed, the class is seen outside this
    /// assembly only through those interfaces.
    /// </summary>
    internal sealed class DatabaseQueryFactory
        : IDatabaseQueryFactory,
            ISyncDatabaseQueryFactory,
            IEntitiesDatabaseQueryFactory,
            IWorkspacesDatabaseQueryFactory,
            IUserDatabaseQueryFactory,
            IClientsDatabaseQueryFactory,
            IProjectsDatabaseQueryFactory,
            IPreferencesDatabaseQueryFactory,
            ITagsDatabaseQueryFactory,
            ITimeEntriesDatabaseQueryFactory,
            IDropDownsDatabaseQueryFactory,
            ITimelineEventsDatabaseQueryFactory,
            IAnalyticsDatabaseQueryFactory,
            IAutotrackingDatabaseQueryFactory,
            IUserOnboardingDatabaseQueryFactory,
            IFavoritesDatabaseQueryFactory,
            IExternalCalendarDatabaseQueryFactory,
            ITimeEntrySuggestionResponseDatabaseQueryFactory,
            ITimeEntrySharingDatabaseQueryFactory,
            IGoalsDatabaseQueryFactory
    {
        /// <summary>
        /// Not used by any method here directly; it only flows into each DbQueryContext built by
        /// createContext.
        /// </summary>
        private readonly ILog log;
        /// <summary>
        /// Also flows into each DbQueryContext. It is the only constructor argument checked for
        /// null.
        /// </summary>
        private readonly IScheduler scheduler;
        /// <summary>
        /// Given to just two queries, the time-entry update and the onboarding update; no other
        /// query receives it.
        /// </summary>
        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// One instance shared by every query that takes a time provider, so all of them read the
        /// current time from the same object.
        /// </summary>
        private readonly CurrentTimeProvider currentTimeProvider;
        /// <summary>
        /// Kept as a delegate rather than a context. Apart from the context given to the dropdown
        /// cache store, the factory holds no DbQueryContext of its own; each query gets a new one
        /// built around this delegate.
        /// </summary>
        private readonly WeldezaDatabase.DbContextCreator createDbContext;
        /// <summary>
        /// Created once in the constructor and shared by every Search query, so whatever it caches
        /// outlives the individual per-query contexts.
        /// </summary>
        private readonly DropDownCacheStore dropdownCacheStore;

        /// <summary>
        /// Like every method here, this constructs the query and returns it without running it;
        /// executing the returned IQuery is left to the caller.
        /// </summary>
        IQuery<Task<Unit>> IAnalyticsDatabaseQueryFactory.StoreUnsentPostHogMessage(PostHogEvent postHogEvent)
            => new StoreUnsentPostHogMessageQuery(createContext(), postHogEvent);

        IQuery<Task<ImmutableList<UnsentPostHogMessage>>> IAnalyticsDatabaseQueryFactory.GetUnsentPostHogMessages()
            => new GetUnsentPostHogMessagesQuery(createContext());

        /// <summary>
        /// The id array and success flag are forwarded exactly as given; an empty or null array is
        /// not checked at this level.
        /// </summary>
        IQuery<Task<Unit>> IAnalyticsDatabaseQueryFactory.UpdateUnsentPostHogMessages(long[] databaseIds, bool isSuccess)
            => new UpdateUnsentPostHogMessagesQuery(createContext(), databaseIds, isSuccess);

        IQuery<Task<ImmutableList<AutotrackingRule>>> IAutotrackingDatabaseQueryFactory.GetAutotrackingRules()
            => new GetAutotrackingRulesQuery(createContext());

        /// <summary>
        /// The rule sequence is handed to the query without being enumerated here, so a lazy
        /// sequence is evaluated wherever the query reads it.
        /// </summary>
        IQuery<Task<ImmutableList<AutotrackingRule>>> IAutotrackingDatabaseQueryFactory.UpdateAutotrackingRules(
            IEnumerable<AutotrackingRule> rules)
            => new UpdateAutotrackingRulesQuery(createContext(), rules);

        /// <summary>
        /// Unlike the update method above, this takes DTOs; any mapping from AutotrackingRuleDto to
        /// AutotrackingRule is left to the query.
        /// </summary>
        IQuery<Task<ImmutableList<AutotrackingRule>>> IAutotrackingDatabaseQueryFactory.ImportAutotrackingRules(IEnumerable<AutotrackingRuleDto> rules)
            => new ImportAutotrackingRulesQuery(createContext(), rules);

        /// <summary>
        /// Name and workspace id reach the query unvalidated; the shared time provider is passed
        /// along with them.
        /// </summary>
        IQuery<Task<Client>> IClientsDatabaseQueryFactory.Create(string name, long workspaceId)
            => new CreateClientQuery(createContext(), currentTimeProvider, name, workspaceId);

        /// <summary>
        /// Each area property returns this, so factory.Projects, factory.Tags and the rest are one
        /// object sharing the same fields and the same dropdown cache store.
        /// </summary>
        public ISyncDatabaseQueryFactory Sync
            => this;

        public IWorkspacesDatabaseQueryFactory Workspaces
            => this;

        public IUserDatabaseQueryFactory User
            => this;

        public IEntitiesDatabaseQueryFactory Entities
            => this;

        public IClientsDatabaseQueryFactory Clients
            => this;

        public IProjectsDatabaseQueryFactory Projects
            => this;

        public ITagsDatabaseQueryFactory Tags
            => this;

        public IPreferencesDatabaseQueryFactory Preferences
            => this;

        public ITimeEntriesDatabaseQueryFactory TimeEntries
            => this;

        public IDropDownsDatabaseQueryFactory DropDowns
            => this;

        public ITimelineEventsDatabaseQueryFactory TimelineEvents
            => this;

        public IAnalyticsDatabaseQueryFactory Analytics
            => this;

        /// <summary>
        /// Same pattern as the properties above, only written on one line.
        /// </summary>
        public IAutotrackingDatabaseQueryFactory Autotracking => this;

        public IUserOnboardingDatabaseQueryFactory UserOnboarding
            => this;

        public IFavoritesDatabaseQueryFactory Favorites => this;

        public IExternalCalendarDatabaseQueryFactory ExternalCalendar => this;

        public ITimeEntrySuggestionResponseDatabaseQueryFactory TimeEntrySuggestions => this;

        public ITimeEntrySharingDatabaseQueryFactory TimeEntrySharing => this;

        public IGoalsDatabaseQueryFactory Goals => this;

        /// <summary>
        /// Only scheduler is checked. dataChangeNotificationService is not stored in a field; it is
        /// used only to build the DropDownCacheStore.
        /// </summary>
        public DatabaseQueryFactory(
            WeldezaDatabase.DbContextCreator createDbContext,
            IDataChangeNotificationService dataChangeNotificationService,
            IScheduler scheduler,
            CurrentTimeProvider currentTimeProvider,
            IAnalyticsService analyticsService,
            ILog log)
        {
            Ensure.Argument.IsNotNull(scheduler, nameof(scheduler));

            this.log = log;
            this.scheduler = scheduler;
            this.analyticsService = analyticsService;
            this.currentTimeProvider = currentTimeProvider;
            // createDbContext, scheduler and log must all be assigned before the cache store is
            // built below, because createContext reads these fields. Creating the store earlier
            // would give its context null values.
            this.createDbContext = createDbContext;

            // The cache store gets its own DbQueryContext, created once here and kept for the
            // factory's lifetime, unlike the per-call contexts of the queries.
            dropdownCacheStore = new DropDownCacheStore(createContext(), dataChangeNotificationService);
        }

        /// <summary>
        /// Returns a new DbQueryContext on every call, so no two queries built by this factory
        /// share one.
        /// </summary>
        private DbQueryContext createContext()
            => new DbQueryContext(createDbContext, scheduler, log);

        /// <summary>
        /// Takes only a context; no time provider or other service is needed to build this query.
        /// </summary>
        IQuery<Task<Unit>> IDatabaseQueryFactory.DeleteLocalUserData()
            => new DeleteLocalUserDataQuery(createContext());

        /// <summary>
        /// This is the only query given the shared dropdownCacheStore; all dropdown searches go
        /// through that single store.
        /// </summary>
        IQuery<Task<IDropDownResults>> IDropDownsDatabaseQueryFactory.Search(IDropDownRequest request)
            => new Weldeza.Storage.EntityFramework.Queries.DropDowns.GetDropDownResultsQuery(createContext(), dropdownCacheStore, request);

        /// <summary>
        /// The generic entity type and idType pass unchanged from the caller to the query; the
        /// factory itself picks no entity set and does not interpret the id.
        /// </summary>
        IQuery<Task<T>> IEntitiesDatabaseQueryFactory.GetById<T>(long id, EntityIdType idType)
            => new GetEntityByIdQuery<T>(createContext(), id, idType);

        /// <summary>
        /// onlyAccessible is forwarded as is; any filtering it implies happens inside the query.
        /// </summary>
        IQuery<Task<ImmutableList<T>>> IEntitiesDatabaseQueryFactory.GetEntitiesForWorkspace<T>(
                long workspaceId,
                EntityIdType idType,
                bool onlyAccessible)
            => new GetEntitiesForWorkspaceQuery<T>(createContext(), workspaceId, idType, onlyAccessible);

        IQuery<Task<ImmutableList<T>>> IEntitiesDatabaseQueryFactory.GetMultipleByIds<T>(long[] ids, EntityIdType idType)
            => new GetMultipleEntitiesByIdsQuery<T>(createContext(), ids, idType);

        /// <summary>
        /// Unlike the read queries above, deletion also receives the time provider along with the
        /// ids and idType.
        /// </summary>
        IQuery<Task<Unit>> IEntitiesDatabaseQueryFactory.DeleteByIds<T>(long[] ids, EntityIdType idType)
            => new DeleteEntitiesQuery<T>(createContext(), currentTimeProvider, ids, idType);

        /// <summary>
        /// Both count queries return EntitiesCount and take only a context; this one is the
        /// unsynced variant.
        /// </summary>
        IQuery<Task<EntitiesCount>> IEntitiesDatabaseQueryFactory.GetUnsyncedEntitiesCount()
            => new GetUnsyncedEntitiesQuery(createContext());

        IQuery<Task<EntitiesCount>> IEntitiesDatabaseQueryFactory.GetEntitiesCount()
            => new GetEntitiesCountQuery(createContext());

        /// <summary>
        /// Import identifies the workspace by a local id and takes no EntityIdType, unlike the
        /// generic entity queries above.
        /// </summary>
        IQuery<Task<Unit>> IEntitiesDatabaseQueryFactory.Import(
                long workspaceLocalId,
                IEnumerable<ImportedTimeEntryDto> importEntities)
            => new ImportEntitiesQuery(
                createContext(), currentTimeProvider,
                workspaceLocalId, importEntities);

        /// <summary>
        /// The external calendar queries are referenced by full namespace, as are several others
        /// below; they take only a context.
        /// </summary>
        IQuery<Task<ImmutableList<IExternalCalendarIntegration>>> IExternalCalendarDatabaseQueryFactory.GetExternalCalendarIntegrations()
            => new Weldeza.Storage.EntityFramework.Queries.Calendar.GetExternalCalendarIntegrationsQuery(createContext());

        IQuery<Task<ImmutableList<IExternalCalendarEvent>>> IExternalCalendarDatabaseQueryFactory.GetExternalCalendarEvents()
            => new Weldeza.Storage.EntityFramework.Queries.Calendar.GetExternalCalendarEventsQuery(createContext());

        /// <summary>
        /// Integrations, calendars and events go into one query together; the three sequences are
        /// not enumerated here.
        /// </summary>
        IQuery<Task<Unit>> IExternalCalendarDatabaseQueryFactory.UpdateExternalCalendars(
            IEnumerable<IExternalCalendarIntegration> integrations,
            IEnumerable<IExternalCalendar> calendars,
            IEnumerable<IExternalCalendarEvent> events)
            => new Weldeza.Storage.EntityFramework.Queries.Calendar.UpdateExternalCalendarsQuery(createContext(), integrations, calendars, events);

        IQuery<Task<ImmutableList<Favorite>>> IFavoritesDatabaseQueryFactory.Get()
            => new Weldeza.Storage.EntityFramework.Queries.Favorites.GetFavoritesQuery(createContext());

        /// <summary>
        /// Per its return type, a failed favorite creation comes back as a CreateFavoriteFailure
        /// inside the Result rather than as a thrown exception.
        /// </summary>
        IQuery<Task<Result<Favorite, CreateFavoriteFailure>>> IFavoritesDatabaseQueryFactory.Create(
                CreateFavoriteDto favoriteDto)
            => new Weldeza.Storage.EntityFramework.Queries.Favorites.CreateFavoriteQuery(
                createContext(), currentTimeProvider, favoriteDto);

        IQuery<Task<ImmutableList<Goal>>> IGoalsDatabaseQueryFactory.Get()
            => new Weldeza.Storage.EntityFramework.Queries.Goals.GetGoalsQuery(createContext());

        IQuery<Task<Goal>> IGoalsDatabaseQueryFactory.Create(CreateGoalDto goalDto)
            => new Weldeza.Storage.EntityFramework.Queries.Goals.CreateGoalQuery(createContext(), currentTimeProvider, goalDto);

        IQuery<Task<Goal>> IGoalsDatabaseQueryFactory.Update(UpdateGoalDto goalDto)
            => new Weldeza.Storage.EntityFramework.Queries.Goals.UpdateGoalQuery(createContext(), currentTimeProvider, goalDto);

        /// <summary>
        /// Returns a plain IQuery&lt;Task&gt;, so the caller receives no value on completion,
        /// unlike the Goal-returning create and update.
        /// </summary>
        IQuery<Task> IGoalsDatabaseQueryFactory.AcknowledgeAchievedGoal(long goalId)
            => new Weldeza.Storage.EntityFramework.Queries.Goals.AcknowledgeAchievedGoalQuery(createContext(), currentTimeProvider, goalId);

        /// <summary>
        /// Preferences update takes no time provider, unlike most other update queries here.
        /// </summary>
        IQuery<Task<Shared.Models.Preferences>> IPreferencesDatabaseQueryFactory.Update(EditPreferencesDto preferences)
            => new UpdatePreferencesQuery(createContext(), preferences);

        IQuery<Task<Shared.Models.Preferences>> IPreferencesDatabaseQueryFactory.Get()
            => new GetPreferencesQuery(createContext());

        /// <summary>
        /// Create and Update both report failure through ProjectSaveFailure in a Result, and both
        /// receive the time provider.
        /// </summary>
        IQuery<Task<Result<Shared.Models.Project, ProjectSaveFailure>>> IProjectsDatabaseQueryFactory.Create(CreateProjectDto project)
            => new CreateProjectQuery(createContext(), currentTimeProvider, project);

        IQuery<Task<Result<Shared.Models.Project, ProjectSaveFailure>>> IProjectsDatabaseQueryFactory.Update(UpdateProjectDto project)
            => new UpdateProjectQuery(createContext(), currentTimeProvider, project);

        IQuery<Task> IProjectsDatabaseQueryFactory.Archive(long projectId)
            => new ArchiveProjectQuery(createContext(), currentTimeProvider, projectId);

        /// <summary>
        /// Resolves to a bool produced by the query; the factory only passes the project id.
        /// </summary>
        IQuery<Task<bool>> IProjectsDatabaseQueryFactory.TogglePin(long projectId)
            => new TogglePinProjectQuery(createContext(), currentTimeProvider, projectId);

        IQuery<Task<ImmutableList<Shared.Models.Project>>> IProjectsDatabaseQueryFactory.Get()
            => new Weldeza.Storage.EntityFramework.Queries.Projects.GetProjectsQuery(createContext());

        IQuery<Task<bool>> IProjectsDatabaseQueryFactory.HasTasks(long projectId)
            => new ProjectHasTasksQuery(createContext(), projectId);

        /// <summary>
        /// prepareRequest is a caller-supplied function from PushRequestEntities to the request
        /// type. The factory passes it to the query without calling it.
        /// </summary>
        IQuery<Task<TRequest>> ISyncDatabaseQueryFactory.MarkEntitiesAsSyncing<TRequest>(Func<PushRequestEntities, TRequest> prepareRequest)
            => new Weldeza.Storage.EntityFramework.Queries.Sync.MarkEntitiesAsSyncingQuery<TRequest>(createContext(), prepareRequest);

        IQuery<Task<Unit>> ISyncDatabaseQueryFactory.ProcessPushResult(ISyncPushResponse pushResponse)
            => new Weldeza.Storage.EntityFramework.Queries.Sync.ProcessPushResultQuery(
                createContext(), currentTimeProvider, pushResponse);

        /// <summary>
        /// The origin value is forwarded unchanged along with the pull response and time provider.
        /// </summary>
        IQuery<Task<Unit>> ISyncDatabaseQueryFactory.ProcessPullResult(
                ISyncPullResponse pullResponse,
                ISyncPullResponse.Origin origin)
            => new Weldeza.Storage.EntityFramework.Queries.Sync.ProcessPullResultQuery(
                createContext(), currentTimeProvider, pullResponse, origin);

        /// <summary>
        /// Receives the pull response and the time provider, like the pull-processing query above.
        /// </summary>
        IQuery<Task<Unit>> ISyncDatabaseQueryFactory.ResetLocalState(ISyncPullResponse response)
            => new Weldeza.Storage.EntityFramework.Queries.Sync.ResetLocalStateQuery(createContext(), currentTimeProvider, response);

        IQuery<Task<Unit>> ISyncDatabaseQueryFactory.CleanUp()
            => new Weldeza.Storage.EntityFramework.Queries.Sync.CleanUpQuery(createContext(), currentTimeProvider);

        /// <summary>
        /// Tags are created against a local workspace id, while GetIdsByNames below takes a server
        /// id plus an EntityIdType.
        /// </summary>
        IQuery<Task<Shared.Models.Tag>> ITagsDatabaseQueryFactory.Create(string name, long workspaceLocalId)
            => new Weldeza.Storage.EntityFramework.Queries.Tags.CreateTagQuery(createContext(), currentTimeProvider, name, workspaceLocalId);

        IQuery<Task<IEnumerable<long>>> ITagsDatabaseQueryFactory.GetIdsByNames(
                IEnumerable<string> names,
                long workspaceServerId,
                EntityIdType idType)
            => new Weldeza.Storage.EntityFramework.Queries.Tags.GetTagIdsByNamesQuery(
                createContext(), names,
                workspaceServerId, idType);

        IQuery<Task<ImmutableList<Shared.Models.Tag>>> ITagsDatabaseQueryFactory.Get()
            => new Weldeza.Storage.EntityFramework.Queries.Tags.GetTagsQuery(createContext());

        /// <summary>
        /// includeContext is forwarded unchanged; the same flag appears on the running and stop
        /// queries below.
        /// </summary>
        IQuery<Task<ImmutableList<Shared.Models.TimeEntry>>> ITimeEntriesDatabaseQueryFactory.GetAllVisible(bool includeContext)
            => new GetAllVisibleTimeEntriesQuery(createContext(), includeContext);

        /// <summary>
        /// Note the argument order: the id comes first and the context second, unlike most
        /// constructors in this class.
        /// </summary>
        IQuery<Task<ImmutableList<Shared.Models.TimeEntry>>> ITimeEntriesDatabaseQueryFactory.GetTimeEntriesForWorkspace(long workspaceLocalId)
            => new GetTimeEntriesForWorkspaceQuery(workspaceLocalId, createContext());

        /// <summary>
        /// Here the time provider is the last constructor argument rather than the second.
        /// </summary>
        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.Create(
                CreateTimeEntryDto timeEntry,
                TimeEntryStartOrigin? startOrigin)
            => new CreateTimeEntryQuery(createContext(), timeEntry, startOrigin, currentTimeProvider);

        /// <summary>
        /// Adds the caller's DefaultProjectSettings to the arguments; startOrigin may be null and
        /// is forwarded as is.
        /// </summary>
        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.CreateFromCli(
                CreateCliTimeEntryDto timeEntry,
                DefaultProjectSettings defaultProjectSettings,
                TimeEntryStartOrigin? startOrigin)
            => new CreateCliTimeEntryQuery(createContext(), timeEntry, defaultProjectSettings, startOrigin, currentTimeProvider);

        /// <summary>
        /// The nullable time-entry id is forwarded as is; this query receives no time provider.
        /// </summary>
        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.ApplyTimeEntryContext(
                long? timeEntryId,
                ITimeEntryContext timeEntryContext)
            => new ApplyTimeEntryContextQuery(createContext(), timeEntryId, timeEntryContext);

        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.StopRunningTimeEntry(bool includeContext)
            => new StopRunningTimeEntryQuery(createContext(), currentTimeProvider, includeContext);

        /// <summary>
        /// Receives the time provider, the nullable entry id and the nullable start origin.
        /// </summary>
        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.ContinueTimeEntry(long? timeEntryId, TimeEntryStartOrigin? startOrigin)
            => new ContinueTimeEntryQuery(createContext(), currentTimeProvider, timeEntryId, startOrigin);

        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.ContinuePomodoroTimeEntry(ContinuePomodoroTimeEntryDto timeEntryDto, TimeEntryStartOrigin? startOrigin)
            => new ContinuePomodoroTimeEntryQuery(createContext(), currentTimeProvider, timeEntryDto, startOrigin);

        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.GetRunningTimeEntry(bool includeContext)
            => new GetRunningTimeEntryQuery(createContext(), includeContext);

        /// <summary>
        /// One of the two queries given analyticsService, alongside the time provider.
        /// </summary>
        IQuery<Task<Shared.Models.TimeEntry>> ITimeEntriesDatabaseQueryFactory.Update(UpdateTimeEntryDto timeEntry)
            => new UpdateTimeEntryQuery(createContext(), currentTimeProvider, analyticsService, timeEntry);

        /// <summary>
        /// Returns an IList instead of the ImmutableList used by the other list queries in this
        /// class.
        /// </summary>
        IQuery<Task<IList<Shared.Models.TimeEntry>>> ITimeEntriesDatabaseQueryFactory.UpdateGroup(UpdateTimeEntryGroupDto timeEntryGroup)
            => new UpdateTimeEntryGroupQuery(createContext(), currentTimeProvider, timeEntryGroup);

        /// <summary>
        /// Resolves to a nullable bool; the context again comes second in the argument list.
        /// </summary>
        IQuery<Task<bool?>> ITimeEntriesDatabaseQueryFactory.HasActiveProjectOrNoProjectQuery(long? timeEntryId)
            => new HasActiveProjectOrNoProjectQuery(timeEntryId, createContext());

        /// <summary>
        /// Returns the non-generic IQuery; the workspace id sequence is handed over unenumerated.
        /// </summary>
        IQuery ITimeEntrySharingDatabaseQueryFactory.UpdateReferencesUnknownUsersInTimeEntriesAndInvitations(IEnumerable<long> workspacesIds)
            => new Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing.UpdateReferencesUnknownUsersInTimeEntriesAndInvitationsQuery(createContext(), workspacesIds);

        IQuery<Task<HashSet<long>>> ITimeEntrySharingDatabaseQueryFactory.GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsers()
            => new Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing.GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsersQuery(createContext());

        /// <summary>
        /// The suggestion's fields are read right here, so a null suggestion throws a
        /// NullReferenceException when Save is called, before any query exists.
        /// </summary>
        IQuery<Task<Unit>> ITimeEntrySuggestionResponseDatabaseQueryFactory.Save(CalendarTimeEntrySuggestionResponse suggestion)
            => new SaveCalendarSuggestionResponseQuery(createContext(), suggestion.Title, suggestion.StartTime, suggestion.Duration, suggestion.Accepted);

        IQuery<Task<ImmutableList<CalendarTimeEntrySuggestionResponse>>> ITimeEntrySuggestionResponseDatabaseQueryFactory.GetCalendarSuggestionResponses()
            => new GetCalendarSuggestionResponsesQuery(createContext());

        /// <summary>
        /// Invitation queries are reached through the suggestion-response interface, although this
        /// one and the next build their queries from separate query namespaces.
        /// </summary>
        IQuery<Task<ImmutableList<Shared.Models.SharedTimeEntryInvitation>>> ITimeEntrySuggestionResponseDatabaseQueryFactory.GetSharedTimeEntryInvitations()
            => new GetSharedTimeEntryInvitationsQuery(createContext());

        IQuery ITimeEntrySuggestionResponseDatabaseQueryFactory.ResolveSharedTimeEntryInvitation(long invitationId, bool isAccepted)
            => new Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing.ResolveSharedTimeEntryInvitationQuery(createContext(), invitationId, isAccepted);

        IQuery<Task<TimelineEvent>> ITimelineEventsDatabaseQueryFactory.Create(
            CreateTimelineEventDto dto)
            => new Weldeza.Storage.EntityFramework.Queries.TimelineEvents.CreateTimelineEventQuery(
                createContext(), dto);


        /// <summary>
        /// Both this and GetAll build GetTimelineEventsQuery; this overload passes the from and to
        /// bounds, GetAll passes none.
        /// </summary>
        IQuery<Task<IEnumerable<TimelineEvent>>> ITimelineEventsDatabaseQueryFactory.Get(
            DateTimeOffset from,
            DateTimeOffset to)
            => new Weldeza.Storage.EntityFramework.Queries.TimelineEvents.GetTimelineEventsQuery(
                createContext(), from, to);

        IQuery<Task<IEnumerable<TimelineEvent>>> ITimelineEventsDatabaseQueryFactory.GetAll()
            => new Weldeza.Storage.EntityFramework.Queries.TimelineEvents.GetTimelineEventsQuery(
                createContext());

        /// <summary>
        /// DeleteOld needs the time provider. DeleteAll below takes only a context and uses a query
        /// from the Timeline namespace.
        /// </summary>
        IQuery<Task<Unit>> ITimelineEventsDatabaseQueryFactory.DeleteOld()
            => new Weldeza.Storage.EntityFramework.Queries.TimelineEvents.DeleteOldTimelineEventsQuery(createContext(), currentTimeProvider);

        IQuery<Task<Unit>> ITimelineEventsDatabaseQueryFactory.DeleteAll()
            => new Weldeza.Storage.EntityFramework.Queries.Timeline.DeleteAllTimelineDataQuery(createContext());

        IQuery<Task<User>> IUserDatabaseQueryFactory.Get()
            => new GetUserQuery(createContext());

        /// <summary>
        /// workspaceId and idType are forwarded unchanged to the query.
        /// </summary>
        IQuery<Task<Unit>> IUserDatabaseQueryFactory.SetDefaultWorkspace(long workspaceId, EntityIdType idType)
            => new SetDefaultWorkspaceQuery(createContext(), workspaceId, idType);

        IQuery<Task<User>> IUserDatabaseQueryFactory.Create(CreateUserDto user)
            => new CreateUserQuery(createContext(), user);

        IQuery<Task<User>> IUserDatabaseQueryFactory.Update(UpdateUserDto user)
            => new UpdateUserQuery(createContext(), user);

        /// <summary>
        /// Onboarding queries key on the user's server id.
        /// </summary>
        IQuery<Task<ImmutableList<UserOnboarding>>> IUserOnboardingDatabaseQueryFactory.GetUserOnboardings(long userServerId)
            => new GetUserOnboardingsQuery(createContext(), userServerId);

        IQuery<Task<UserOnboarding>> IUserOnboardingDatabaseQueryFactory.GetUserOnboardingForFlow(long userServerId, OnboardingFlowType flowType)
            => new GetUserOnboardingForFlowQuery(createContext(), userServerId, flowType);

        /// <summary>
        /// The second query that receives analyticsService.
        /// </summary>
        IQuery<Task<Unit>> IUserOnboardingDatabaseQueryFactory.UpdateUserOnboarding(UserOnboarding userOnboarding)
            => new UpdateUserOnboardingQuery(createContext(), userOnboarding, analyticsService);

        /// <summary>
        /// onlyAccessible is forwarded like in GetEntitiesForWorkspace.
        /// </summary>
        IQuery<Task<ImmutableList<Shared.Models.Workspace>>> IWorkspacesDatabaseQueryFactory.Get(bool onlyAccessible)
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.GetWorkspacesQuery(createContext(), onlyAccessible);

        /// <summary>
        /// CreateDefault receives the time provider; GetDefault below does not.
        /// </summary>
        IQuery<Task<Unit>> IWorkspacesDatabaseQueryFactory.CreateDefault()
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.CreateDefaultWorkspaceQuery(createContext(), currentTimeProvider);

        IQuery<Task<Shared.Models.Workspace>> IWorkspacesDatabaseQueryFactory.GetDefault()
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.GetDefaultWorkspaceQuery(createContext());

        /// <summary>
        /// The feature type is written out as Shared.Models.Feature here and in the next method.
        /// </summary>
        IQuery<Task<bool>> IWorkspacesDatabaseQueryFactory.IsFeaturePermissionAvailable(long workspaceId, Shared.Models.Feature feature)
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.IsFeaturePermissionAvailableQuery(createContext(), workspaceId, feature);

        IQuery<Task<HashSet<long>>> IWorkspacesDatabaseQueryFactory.GetWorkspacesWithFeaturePermissionAvailable(Shared.Models.Feature feature)
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.GetWorkspacesWithFeaturePermissionAvailableQuery(createContext(), feature);

        /// <summary>
        /// The context comes last in this constructor, after workspaceId and excludeSelf.
        /// </summary>
        IQuery<Task<Shared.Models.WorkspaceUsersAndGroups>> IWorkspacesDatabaseQueryFactory.GetUsersAndGroups(long workspaceId, bool excludeSelf)
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.GetWorkspaceUsersAndGroupsQuery(workspaceId, excludeSelf, createContext());

        /// <summary>
        /// The current time comes in as an explicit argument instead of the shared provider, and
        /// the context is passed last.
        /// </summary>
        IQuery<Task> IWorkspacesDatabaseQueryFactory.UpdateWorkspaceUsersAndGroups(long workspaceId, DateTimeOffset currentTime, IEnumerable<INetworkingUserAccount> networkingWorkspaceUsers, IEnumerable<INetworkingUserGroup> networkingWorkspaceUserGroups)
            => new Weldeza.Storage.EntityFramework.Queries.Workspaces.UpdateWorkspaceUsersAndGroupsQuery(
                workspaceId,
                currentTime,
                networkingWorkspaceUsers,
                networkingWorkspaceUserGroups,
                createContext());
    }
}
