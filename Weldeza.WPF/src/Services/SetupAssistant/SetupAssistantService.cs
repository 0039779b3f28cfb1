/*
 * Tracks a first-run setup checklist for the desktop app: it decides each checklist item's
 * starting state, persists the states in local settings, and moves items between states as the
 * user's data and preferences change. The constructor wires persisted flags and shared time-entry
 * streams. Initialize either resumes a saved checklist or builds a new one from current
 * preferences, entity counts and the user's time-tracking intent. Reveal strategies and completion
 * observers are attached only while the assistant is marked active. Every state change goes
 * through the saved SetupItemsState, which is read, changed and saved back each time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Weldeza.Core;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.SetupAssistant;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using IdleDetectionSettings = Weldeza.Shared.Models.Settings.IdleDetectionSettings;

namespace Weldeza.WPF.Services.SetupAssistant
{
    public partial class SetupAssistantService : ISetupAssistantService, IDisposable
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ILocalSettings localSettings;
        private readonly IForegroundWindowInfoProvider foregroundWindowInfoProvider;
        private readonly ITimeService timeService;
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Built in the constructor rather than with the other strategies, so CanRevealGoals and
        /// CanRevealFavorites have a value before Initialize runs; setupRevealStrategies reuses
        /// these same instances.
        /// </summary>
        private readonly GoalsRevealStrategy goalsRevealStrategy;
        private readonly FavoritesRevealStrategy favoritesRevealStrategy;


        private readonly ISettingsStorage<bool> isSetupAssistantActiveStorage;
        /// <summary>
        /// One stream of the user's visible time entries, shared by the new-user check and every
        /// reveal strategy that takes time entries.
        /// </summary>
        private readonly IObservable<IEnumerable<TimeEntry>> allTimeEntries;
        private readonly ISettingsStorage<bool> isNewUserStorage;

        /// <summary>
        /// Starts false and is set true only by a first-run Initialize that does not suppress
        /// auto-open.
        /// </summary>
        private readonly BehaviorRelay<bool> isAutoOpenedRelay = new BehaviorRelay<bool>(initial: false);

        private readonly Relay<(SetupAssistantItemType, SetupAssistantItemStatus)> stateTransitionRelay =
            new Relay<(SetupAssistantItemType, SetupAssistantItemStatus)>();

        private readonly Relay timeEntryWasManuallyEdited = new Relay();

        /// <summary>
        /// Holds subscriptions that live as long as the service and are released in Dispose.
        /// </summary>
        private readonly CompositeDisposable disposable = new CompositeDisposable();

        /// <summary>
        /// Rebuilt on each call to setupRevealStrategies and stays null until the assistant is
        /// first found active.
        /// </summary>
        private List<ISetupItemRevealStrategy> revealStrategies;

        public IObservable<bool> IsSetupAssistantActive { get; }
        public IObservable<bool> IsNewUser { get; }
        public IObservable<bool> CanRevealGoals { get; private set; }
        public IObservable<bool> CanRevealFavorites { get; private set; }
        public IObservable<bool> IsAutoOpened { get; }

        public SetupAssistantService(
            IInteractorFactory interactorFactory,
            IDatabaseQueryFactory databaseQueryFactory,
            ILocalSettings localSettings,
            IAppDataSource appDataSource,
            IForegroundWindowInfoProvider foregroundWindowInfoProvider,
            ITimeService timeService,
            IAnalyticsService analyticsService
        )
        {
            this.interactorFactory = interactorFactory;
            this.databaseQueryFactory = databaseQueryFactory;
            this.localSettings = localSettings;
            this.foregroundWindowInfoProvider = foregroundWindowInfoProvider;
            this.timeService = timeService;
            this.analyticsService = analyticsService;

            // DistinctUntilChanged stops repeated false values from ReportSetupAssistantWasClosed
            // reaching subscribers when the assistant was never auto-opened.
            IsAutoOpened = isAutoOpenedRelay
                .DistinctUntilChanged();

            isNewUserStorage = SettingsStorageFactory.Create(
                appDataSource,
                defaultValue: true,
                AppDataKey.IsNewUser,
                appData => appData.AsBool());

            allTimeEntries = interactorFactory
                .TimeEntries
                .ObserveAllTimeEntriesVisibleToUser()
                .Execute();

            // Needs isNewUserStorage and allTimeEntries, so it must come after both assignments
            // above.
            IsNewUser = setupIsNewUserObservable(isNewUserStorage, allTimeEntries);

            isSetupAssistantActiveStorage = SettingsStorageFactory.Create(
                appDataSource,
                defaultValue: false,
                AppDataKey.IsSetupAssistantActive,
                appData => appData.AsBool());

            // Deferred so each subscriber reads the storage's value stream at subscription time,
            // after any Save made by Initialize.
            IsSetupAssistantActive = Observable.Defer(() => isSetupAssistantActiveStorage.ValueObservable());

            // The new-user flag is read once here; a later Save to isNewUserStorage does not reach
            // either strategy.
            goalsRevealStrategy = new GoalsRevealStrategy(interactorFactory, allTimeEntries, isNewUserStorage.CurrentValue);
            CanRevealGoals = goalsRevealStrategy.CanReveal;

            favoritesRevealStrategy = new FavoritesRevealStrategy(interactorFactory, allTimeEntries, isNewUserStorage.CurrentValue);
            CanRevealFavorites = favoritesRevealStrategy.CanReveal;
        }

        /// <summary>
        /// Guard shared by both Initialize paths, so no reveal or completion subscriptions are made
        /// for an inactive assistant.
        /// </summary>
        private void setupObservablesIfNeeded()
        {
            var isActive = isSetupAssistantActiveStorage.CurrentValue;
            if (!isActive)
                return;

            // Strategies are created first; setupRevealObservables and setupCompletionObservables
            // are called after it in this order.
            setupRevealStrategies(allTimeEntries, isNewUserStorage.CurrentValue);
            setupRevealObservables();
            setupCompletionObservables();
        }

        private IObservable<bool> setupIsNewUserObservable(ISettingsStorage<bool> isNewUserStorage, IObservable<IEnumerable<TimeEntry>> allTimeEntries)
        {
            // For a returning user (flag already false) nothing is subscribed and the stored value
            // is reported as is.
            if (isNewUserStorage.CurrentValue)
            {
                // Clears the flag the first time any visible time entry exists. Take(1) ends the
                // subscription after that single save, and an empty list such as [] is skipped by
                // Where.
                allTimeEntries
                    .Where(entries => entries.Any())
                    .Take(1)
                    .Subscribe(_ => isNewUserStorage.Save(false))
                    .DisposedBy(disposable);
            }

            return Observable.Defer(() => isNewUserStorage.ValueObservable());
        }

        private void setupRevealStrategies(
            IObservable<IEnumerable<TimeEntry>> allTimeEntries,
            bool isNewUser)
        {
            // Observable.Timer is cold, so each of the three strategies below that subscribes
            // starts its own one-hour timer and then follows foreground window changes. Blank or
            // whitespace titles are dropped before they reach the strategies.
            var windowTitleAfterOneHour = Observable
                .Timer(TimeSpan.FromHours(1))
                .SelectMany(_ => foregroundWindowInfoProvider.ForegroundWindowChanged
                    .Select(w => w.Title))
                .Where(title => !string.IsNullOrWhiteSpace(title));

            // Goals and favorites are the instances made in the constructor, so their CanReveal
            // streams already exposed to callers stay the same objects.
            revealStrategies = new List<ISetupItemRevealStrategy>
            {
                goalsRevealStrategy,
                favoritesRevealStrategy,
                new TasksRevealStrategy(allTimeEntries),
                new TagsRevealStrategy(allTimeEntries),
                new PomodoroRevealStrategy(allTimeEntries),
                new ReportsRevealStrategy(allTimeEntries),
                new MobileAppRevealStrategy(allTimeEntries),
                new TimelineRevealStrategy(windowTitleAfterOneHour),
                new AutotrackerRevealStrategy(windowTitleAfterOneHour),
                new MinitimerRevealStrategy(windowTitleAfterOneHour),
                new RemindersRevealStrategy(interactorFactory),
                new ShortcutsRevealStrategy(),
                new IdleDetectionRevealStrategy(interactorFactory),
            };
        }

        public void ReportTimeEntryWasManuallyEdited()
        {
            // Emits a value-free signal on the relay; nothing is stored.
            timeEntryWasManuallyEdited.Accept();
        }

        public void ReportSetupAssistantWasClosed()
        {
            isAutoOpenedRelay.Accept(false);
        }

        /// <summary>
        /// A saved checklist is resumed and never rebuilt; the first-run branch below runs only
        /// when no item has any state yet.
        /// </summary>
        public async Task Initialize(bool suppressAutoOpen = false)
        {
            var setupItemsState = localSettings.SetupItemsState.CurrentValue;

            if (setupItemsState.HasAnyState)
            {
                var now = timeService.CurrentDateTime.DateTime;

                // With saved states, the assistant keeps running only while some item is still
                // actionable at the current time; otherwise it is switched off for good and no
                // observers are attached.
                if (setupItemsState.HasActionableItems(now))
                {
                    setupObservablesIfNeeded();
                    return;
                }

                isSetupAssistantActiveStorage.Save(false);
                return;
            }

            // Set before the awaits below, so subscribers to IsAutoOpened may see true while
            // initial states are still being computed.
            isAutoOpenedRelay.Accept(!suppressAutoOpen);

            // Collects every public static SetupAssistantItem field by reflection. DistinctBy
            // keeps the first field for each Type, so two fields sharing one type yield a single
            // checklist entry.
            var allSetupItems = typeof(SetupAssistantItem)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(SetupAssistantItem))
                .Select(f => (SetupAssistantItem)f.GetValue(null))
                .DistinctBy(item => item.Type)
                .ToList();

            setupItemsState = SetupItemsStateSettings.Initial;
            var preferences = await interactorFactory.Preferences.Get().Execute();
            var entitiesCount = await databaseQueryFactory.Entities.GetEntitiesCount().Execute();
            var timeTrackingIntent = localSettings.TimeTrackingIntent.CurrentValue;

            // The assistant is active only for an account with zero time entries; for example, 3
            // existing entries store false and setupObservablesIfNeeded at the end returns at
            // once.
            isSetupAssistantActiveStorage.Save(entitiesCount.TimeEntries == 0);

            // States are computed one item at a time, each awaited in turn, and saved together
            // only after the loop.
            foreach (var item in allSetupItems)
            {
                var state = await determineInitialState(item.Type, preferences, entitiesCount, timeTrackingIntent);
                setupItemsState.SetState(item.Type, state);
            }

            // Saving here makes HasAnyState true, so later calls take the resume branch above.
            localSettings.SetupItemsState.Save(setupItemsState);
            setupObservablesIfNeeded();
        }

        private async Task<SetupAssistantItemState> determineInitialState(
            SetupAssistantItemType type,
            Preferences preferences,
            EntitiesCount entitiesCount,
            TimeTrackingIntent timeTrackingIntent)
        {
            // Items already covered by the user's data or settings start Irrelevant; the rest
            // start Active or Pending, often chosen by intent. Types not listed fall to the
            // default and start Pending.
            switch (type)
            {
                case SetupAssistantItemType.Goals:
                    var hasGoals = (await databaseQueryFactory.Goals.Get().Execute()).Any();
                    // Existing goals make the item Irrelevant whatever the intent, and only the
                    // Team intent starts it as Active.
                    return hasGoals
                        ? SetupAssistantItemState.Irrelevant :
                        timeTrackingIntent == TimeTrackingIntent.Team
                            ? SetupAssistantItemState.Active
                            : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Projects:
                    // Projects start Active for anyone without projects, whatever the intent; for
                    // example, 0 projects gives Active and 2 gives Irrelevant.
                    return entitiesCount.Projects > 0 ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Active;

                case SetupAssistantItemType.Tags:
                    return entitiesCount.Tags > 0 ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                // Example: RecordTimeline false with intent Studying gives Active, while intent
                // Team gives Pending; RecordTimeline true gives Irrelevant for every intent.
                case SetupAssistantItemType.Timeline:
                    if (preferences.RecordTimeline)
                        return SetupAssistantItemState.Irrelevant;
                    var isTimelineActive = timeTrackingIntent == TimeTrackingIntent.Personal
                                           || timeTrackingIntent == TimeTrackingIntent.Freelancing
                                           || timeTrackingIntent == TimeTrackingIntent.Exploring
                                           || timeTrackingIntent == TimeTrackingIntent.Studying;
                    return isTimelineActive ? SetupAssistantItemState.Active : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.ManualMode:
                    // Manual mode already in use makes the item Irrelevant.
                    if (preferences.TimeEntryStartStopInputMode == TimeEntryStartStopInputMode.Manual)
                        return SetupAssistantItemState.Irrelevant;
                    var isInputModeActive = timeTrackingIntent == TimeTrackingIntent.Personal
                                            || timeTrackingIntent == TimeTrackingIntent.Exploring;
                    return isInputModeActive ? SetupAssistantItemState.Active : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.CalendarIntegration:
                    // Unlike most items, calendar integration starts Active rather than Pending
                    // when nothing is set up.
                    return await setupExternalCalendarIntegrationState();

                case SetupAssistantItemType.IdleDetection:
                    return preferences.IdleDetectionSettings.Enabled ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Autotracker:
                    return preferences.AutotrackingEnabled ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Minitimer:
                    return preferences.UseMiniTimer ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Shortcuts:
                    return hasAnyShortcutEnabled(preferences) ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Favorites:
                    var hasFavorites = (await databaseQueryFactory.Favorites.Get().Execute()).Any();
                    return hasFavorites
                        ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                case SetupAssistantItemType.Reminders:
                    // The Reminders item turns on the task count: any existing task makes it
                    // Irrelevant.
                    return entitiesCount.Tasks > 0 ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Pending;

                default:
                    return SetupAssistantItemState.Pending;
            }

            async Task<SetupAssistantItemState> setupExternalCalendarIntegrationState()
            {
                // Awaits only the first list of integrations; an empty list gives false, so the
                // item starts Active.
                var hasIntegrations = await interactorFactory.ExternalCalendar
                    .ObserveExternalCalendarIntegrations().Execute()
                    .Take(1)
                    .Select(integrations => integrations.Any());
                return hasIntegrations ? SetupAssistantItemState.Irrelevant : SetupAssistantItemState.Active;
            }
        }

        /// <summary>
        /// True when at least one of the three hotkeys differs from HotKey.None; used both for the
        /// initial Shortcuts state and for its completion check.
        /// </summary>
        private static bool hasAnyShortcutEnabled(Preferences preferences)
            => preferences.ShowHideWeldezaKeyboardShortcut != HotKey.None
               || preferences.StopContinueKeyboardShortcut != HotKey.None
               || preferences.StopStartKeyboardShortcut != HotKey.None;

        private void setupCompletionObservables()
        {
            // Entity types are watched through their interactor streams. Items lacking a stream
            // here, such as ManualMode, Reminders and Minitimer, are not watched by this method.
            observeEntityCompletion<Project>(interactorFactory.Projects.ObserveProjects().Execute(), SetupAssistantItemType.Projects);
            observeEntityCompletion<Tag>(interactorFactory.Tags.ObserveTags().Execute(), SetupAssistantItemType.Tags);
            observeEntityCompletion<Goal>(interactorFactory.Goals.ObserveGoals().Execute(), SetupAssistantItemType.Goals);
            observeEntityCompletion<Favorite>(interactorFactory.Favorites.ObserveFavorites().Execute(), SetupAssistantItemType.Favorites);
            observeEntityCompletion<IExternalCalendarIntegration>(interactorFactory.ExternalCalendar.ObserveExternalCalendarIntegrations().Execute(), SetupAssistantItemType.CalendarIntegration);

            // One preference-change stream is passed to all four checks; each check picks a single
            // flag or condition from the same Preferences value.
            var preference = interactorFactory.Preferences.ObserveChanges().Execute();
            // Each selector matches the condition that made the item Irrelevant in
            // determineInitialState, so the same setting counts both at start and later.
            observePreferenceCompletion(preference, p => p.IdleDetectionSettings.Enabled, SetupAssistantItemType.IdleDetection);
            observePreferenceCompletion(preference, p => p.AutotrackingEnabled, SetupAssistantItemType.Autotracker);
            observePreferenceCompletion(preference, p => p.RecordTimeline, SetupAssistantItemType.Timeline);
            observePreferenceCompletion(preference, hasAnyShortcutEnabled, SetupAssistantItemType.Shortcuts);
        }

        /// <summary>
        /// Allows only Pending to Active and Active to Completed. Any other request, such as
        /// Completed for a Pending item or Active for a Completed one, is ignored without saving.
        /// </summary>
        private void applyStateTransition((SetupAssistantItemType Type, SetupAssistantItemStatus Status) transition)
        {
            var (setupItemType, status) = transition;
            var setupItemsState = localSettings.SetupItemsState.CurrentValue;
            var currentState = setupItemsState.GetState(setupItemType);
            // A type with no saved entry has no state to move from, so the request is dropped.
            if (currentState == null) return;

            var isValidTransition = (status == SetupAssistantItemStatus.Active && currentState.Status == SetupAssistantItemStatus.Pending)
                                    || (status == SetupAssistantItemStatus.Completed && currentState.Status == SetupAssistantItemStatus.Active);

            if (!isValidTransition) return;

            // Completed states carry the current time; an Active state has no timestamp.
            var newState = status == SetupAssistantItemStatus.Completed
                ? SetupAssistantItemState.Completed(timeService.CurrentDateTime.DateTime)
                : new SetupAssistantItemState(status, null);

            setupItemsState.SetState(setupItemType, newState);
            // The whole settings object is saved back, so this read-change-save must finish before
            // another transition reads CurrentValue.
            localSettings.SetupItemsState.Save(setupItemsState);

            if (status == SetupAssistantItemStatus.Completed)
            {
                // The analytics event is sent only after the completed state has been saved.
                analyticsService.Track(new SetupAssistantItemCompletedEvent(setupItemType));
            }
        }

        public void Dispose()
        {
            // Ends the subscriptions held in the composite, including the new-user check from
            // setupIsNewUserObservable if it had not yet fired.
            disposable.Dispose();
        }
    }
}
