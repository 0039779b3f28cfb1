/*
 * Builds the setup assistant's list of suggested features and runs the action behind whichever
 * card the user picks. On activation it combines the saved per-item setup state, the current time
 * (re-read only when the hour changes) and the current workspace's feature permissions, then
 * splits the matching items into an active list and a recently viewed list. Both lists, and the
 * visibility and opened flags derived from them, are published on the main scheduler. Picking a
 * card stores it in a shared selected item, which the action and skip commands later read. Some
 * card actions and every skip save a new state for the item with the current time, and that state
 * flows back into the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.SetupAssistant;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    /// <summary>
    /// Also works as an activatable view model, so the state subscriptions live only between
    /// activation and deactivation.
    /// </summary>
    public class SetupAssistantViewModel : ReactiveObject, IActivatableViewModel, ILoadableViewModel
    {
        private readonly RootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ILocalSettings localSettings;
        private readonly ITimeService timeService;
        private readonly IAnalyticsService analyticsService;
        private readonly ISetupAssistantService setupAssistantService;

        /// <summary>
        /// No buffer size is given, so every list pushed so far is replayed to a late subscriber in
        /// order, ending with the current one.
        /// </summary>
        private readonly ReplaySubject<IEnumerable<SetupAssistantItem>> activeSetupItems = new ReplaySubject<IEnumerable<SetupAssistantItem>>();
        /// <summary>
        /// Holds the items that have a timestamp younger than the visibility threshold, filled by
        /// populateSetupItems together with the active list.
        /// </summary>
        private readonly ReplaySubject<IEnumerable<SetupAssistantItem>> previouslyViewedSetupItems = new ReplaySubject<IEnumerable<SetupAssistantItem>>();
        private readonly Relay<PreferencesWindowViewModel> openPreferencesRelay = new Relay<PreferencesWindowViewModel>();
        private readonly Relay<string> openUrl = new Relay<string>();
        /// <summary>
        /// Set by openSetupCard and read by performAction and skipItem, so a card must be opened
        /// before its action or skip does anything; only skipItem clears it.
        /// </summary>
        private SetupAssistantItem selectedItem;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public IObservable<IEnumerable<SetupAssistantItem>> ActiveSetupItems { get; }

        public IObservable<IEnumerable<SetupAssistantItem>> PreviouslyViewedSetupItems { get; }

        public IObservable<PreferencesWindowViewModel> OpenPreferences { get; }
        public IObservable<string> OpenUrl { get; }

        public IObservable<bool> IsVisible { get; }

        public IObservable<bool> IsOpened { get; }

        public ReactiveCommand<SetupAssistantItem, SetupAssistantItem> OpenSetupCard { get; }

        public ReactiveCommand<Unit, Unit> CardAction { get; }

        public ReactiveCommand<Unit, Unit> CardSkip { get; }

        public ViewModelInteraction<CreateProjectViewModel, CreateProjectViewModel.Input, TimeEntryUpdate> CreateProjectDialog { get; }

        public ViewModelInteraction<EditGoalViewModel> CreateGoalDialog { get; }

        public ViewModelInteraction<CreateFavoriteViewModel> CreateFavoriteDialog { get; }

        /// <summary>
        /// Starts at 1 until the current-workspace stream pushes after activation, so permission
        /// lookups and a goal dialog opened before then use that initial id.
        /// </summary>
        private readonly BehaviorSubject<long> currentWorkspaceId = new BehaviorSubject<long>(1);
        /// <summary>
        /// Keeps only the latest workspace list; createProject awaits its first replayed value, so
        /// it waits until the workspace stream has emitted at least once.
        /// </summary>
        private readonly ReplaySubject<ImmutableList<Workspace>> workspacesSubject = new ReplaySubject<ImmutableList<Workspace>>(1);
        /// <summary>
        /// Starts as null until preference changes arrive; switchToPomodoroTabIfEnabled treats null
        /// as Pomodoro not being enabled.
        /// </summary>
        private readonly BehaviorSubject<Preferences> preferences = new BehaviorSubject<Preferences>(null);

        public SetupAssistantViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider,
            ILocalSettings localSettings,
            ITimeService timeService,
            ISetupAssistantService setupAssistantService)
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.localSettings = localSettings;
            this.timeService = timeService;
            this.setupAssistantService = setupAssistantService;

            // Each handled request builds a fresh create-project view model from the input passed
            // to Handle; the dialog's TimeEntryUpdate result is what createProject checks for
            // null.
            CreateProjectDialog = new ViewModelInteraction<CreateProjectViewModel, CreateProjectViewModel.Input, TimeEntryUpdate>(
                input => new CreateProjectViewModel(schedulerProvider, interactorFactory, analyticsService, input)
            );

            // The workspace id is read when the dialog is handled, not at construction, so a goal
            // is created in whichever workspace is current at that moment.
            CreateGoalDialog = new ViewModelInteraction<EditGoalViewModel>(
                () => rootViewModel.Load<EditGoalViewModel, EditGoalViewModelInput>(EditGoalViewModelInput.Create(currentWorkspaceId.Value))
            );

            CreateFavoriteDialog = new ViewModelInteraction<CreateFavoriteViewModel>(
                () => new CreateFavoriteViewModel(rootViewModel, interactorFactory)
            );

            ActiveSetupItems = activeSetupItems.ObserveOn(schedulerProvider.MainScheduler);
            PreviouslyViewedSetupItems = previouslyViewedSetupItems.ObserveOn(schedulerProvider.MainScheduler);

            // Both sources start with an empty list so CombineLatest can emit before either has
            // produced one; the first value is false. With an empty active list and one viewed
            // item the result becomes true, and it stays true while either list is non-empty.
            IsVisible = ActiveSetupItems
                .StartWith(Array.Empty<IEnumerable<SetupAssistantItem>>())
                .CombineLatest(
                    PreviouslyViewedSetupItems
                        .StartWith(Array.Empty<IEnumerable<SetupAssistantItem>>()),
                    (active, viewed) => active.Any() || viewed.Any()
                )
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler);

            // True only while the service reports auto-open and at least one list is non-empty, so
            // an empty assistant never shows as opened.
            IsOpened = setupAssistantService.IsAutoOpened
                .CombineLatest(IsVisible, (autoOpened, isVisible) => autoOpened && isVisible)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler);

            // Null view models pushed into the relay are dropped before reaching the view.
            OpenPreferences = openPreferencesRelay
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler);

            OpenUrl = openUrl
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler);

            // Returns the opened item as the command result after recording it as the selection.
            OpenSetupCard = ReactiveCommand.Create<SetupAssistantItem, SetupAssistantItem>(
                openSetupCard
            );

            // Asynchronous; it works on whatever item openSetupCard stored last.
            CardAction = ReactiveCommand.CreateFromTask(
                performAction
            );

            CardSkip = ReactiveCommand.Create(
                skipItem
            );

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // The settings observable supplies the state (status and timestamp) of each setup
            // item.
            var setupItemsStateSettingsObservable = interactorFactory.LocalSettings.ObserveSetupItemsStateSettings().Execute();
            // Only emits when the hour component changes, for example from 10:59 to 11:00, so
            // time-based expiry of viewed items is checked at most once per hour.
            var currentDateTimeObservable = timeService.CurrentDateTimeObservable
                .DistinctUntilChanged(date => date.Hour)
                .Select(date => date.DateTime);

            // Each workspace id is passed to isFeatureAvailable, so permissions follow the current
            // workspace.
            var hasFavoritesPermission = currentWorkspaceId
                .Switch(wId => isFeatureAvailable(wId, Feature.Favorites));
            var hasTasksPermission = currentWorkspaceId
                .Switch(wId => isFeatureAvailable(wId, Feature.Tasks));
            var hasBillablePermission = currentWorkspaceId
                .Switch(wId => isFeatureAvailable(wId, Feature.Billable));

            // CombineLatest emits only after all three permission checks have produced a value;
            // after that any single change rebuilds the permission set.
            var featurePermissions = hasFavoritesPermission
                .CombineLatest(hasTasksPermission, hasBillablePermission,
                    (favorites, tasks, billable) => new SetupFeaturePermissions(favorites, tasks, billable));

            // Rebuilds both item lists whenever the settings, the hour or the permissions change,
            // once each has emitted at least once.
            setupItemsStateSettingsObservable
                .CombineLatest(currentDateTimeObservable, featurePermissions)
                .Subscribe(populateSetupItems)
                .DisposeWith(disposable);

            // Feeds the replayed workspace list that createProject waits on.
            interactorFactory
                .Workspaces
                .ObserveChanges()
                .Execute()
                .Subscribe(workspacesSubject)
                .DisposeWith(disposable);

            // Replaces the initial workspace id and drives the permission lookups above.
            interactorFactory.Workspaces
                .ObserveCurrentWorkspaceId()
                .Execute()
                .Subscribe(currentWorkspaceId)
                .DisposeWith(disposable);

            // Feeds the preferences value read by switchToPomodoroTabIfEnabled.
            interactorFactory.Preferences.ObserveChanges()
                .Execute()
                .Subscribe(preferences)
                .DisposeWith(disposable);
        }

        public void ReportSetupAssistantWasClosed() => setupAssistantService.ReportSetupAssistantWasClosed();

        /// <summary>
        /// Items with no saved timestamp go to the active list; items with a timestamp go to the
        /// viewed list only while their age is below the threshold, and older ones are dropped from
        /// both. If the threshold were 24 hours, an item stamped 3 hours ago would be listed as
        /// viewed and one stamped 30 hours ago would not appear. Both lists keep the order from
        /// getSetupItems.
        /// </summary>
        private void populateSetupItems(
            SetupItemsStateSettings settings,
            DateTime now,
            SetupFeaturePermissions featurePermissions)
        {
            var completedItems = new List<SetupAssistantItem>();
            var activeItems = new List<SetupAssistantItem>();

            IEnumerable<SetupAssistantItem> setupItems = getSetupItems(settings, featurePermissions);

            foreach (var item in setupItems)
            {
                var timestamp = settings.GetState(item.Type)?.Timestamp;

                if (timestamp is null)
                {
                    activeItems.Add(item);
                }
                else if(now - timestamp.Value < Constants.SetupAssistantItemVisibilityThreshold)
                {
                    completedItems.Add(item);
                }
            }

            activeSetupItems.OnNext(activeItems);
            previouslyViewedSetupItems.OnNext(completedItems);
        }

        /// <summary>
        /// The order of the include calls is the display order, and the time tracking intent
        /// chooses which items and order apply. An intent matched by no case adds only the shared
        /// tail of items.
        /// </summary>
        private IEnumerable<SetupAssistantItem> getSetupItems(
            SetupItemsStateSettings settings,
            SetupFeaturePermissions featurePermissions)
        {
            var intent = localSettings.TimeTrackingIntent.CurrentValue;

            var items = new List<SetupAssistantItem>();

            // Adds the item only when its saved status is Pending, Active or Skipped; an item with
            // no saved state gives a null status and is left out, as is any other status.
            void include(SetupAssistantItem item)
            {
                var state = settings.GetState(item.Type)?.Status;

                if (state == SetupAssistantItemStatus.Pending
                    || state == SetupAssistantItemStatus.Active
                    || state == SetupAssistantItemStatus.Skipped)
                {
                    items.Add(item);
                }
            }

            // Permission-gated items are left out when the current workspace lacks the feature,
            // even if their status would allow them.
            void includeConditional(SetupAssistantItem item, bool permission)
            {
                if (permission) include(item);
            }

            switch (intent)
            {
                case TimeTrackingIntent.Exploring:
                case TimeTrackingIntent.Studying:
                    include(SetupAssistantItem.ProjectsGeneric);
                    include(SetupAssistantItem.ManualModeGeneric);
                    include(SetupAssistantItem.CalendarIntegrationGeneric);
                    include(SetupAssistantItem.TimelineGeneric);
                    include(SetupAssistantItem.GoalsGeneric);
                    includeConditional(SetupAssistantItem.FavoritesGeneric, featurePermissions.CanAccessFavorites);
                    includeConditional(SetupAssistantItem.TasksGeneric, featurePermissions.CanAccessTasks);
                    include(SetupAssistantItem.PomodoroModeGeneric);
                    include(SetupAssistantItem.ReportsGeneric);
                    break;

                case TimeTrackingIntent.Personal:
                    include(SetupAssistantItem.ProjectsGeneric);
                    include(SetupAssistantItem.CalendarIntegrationGeneric);
                    include(SetupAssistantItem.GoalsGeneric);
                    include(SetupAssistantItem.PomodoroModeGeneric);
                    includeConditional(SetupAssistantItem.FavoritesGeneric, featurePermissions.CanAccessFavorites);
                    includeConditional(SetupAssistantItem.TasksGeneric, featurePermissions.CanAccessTasks);
                    include(SetupAssistantItem.TimelineGeneric);
                    include(SetupAssistantItem.ManualModeGeneric);
                    include(SetupAssistantItem.ReportsGeneric);
                    break;

                case TimeTrackingIntent.Team:
                    include(SetupAssistantItem.ProjectsGeneric);
                    include(SetupAssistantItem.CalendarIntegrationGeneric);
                    includeConditional(SetupAssistantItem.BillableHoursGeneric, featurePermissions.CanAccessBillable);
                    include(SetupAssistantItem.TimelineTeam);
                    include(SetupAssistantItem.GoalsGeneric);
                    includeConditional(SetupAssistantItem.FavoritesGeneric, featurePermissions.CanAccessFavorites);
                    includeConditional(SetupAssistantItem.TasksGeneric, featurePermissions.CanAccessTasks);
                    include(SetupAssistantItem.ManualModeGeneric);
                    include(SetupAssistantItem.PomodoroModeGeneric);
                    include(SetupAssistantItem.ReportsGeneric);
                    break;

                case TimeTrackingIntent.Freelancing:
                    include(SetupAssistantItem.ProjectsTeam);
                    include(SetupAssistantItem.CalendarIntegrationTeam);
                    include(SetupAssistantItem.TimelineTeam);
                    include(SetupAssistantItem.ReportsTeam);
                    include(SetupAssistantItem.GoalsTeam);
                    includeConditional(SetupAssistantItem.FavoritesGeneric, featurePermissions.CanAccessFavorites);
                    includeConditional(SetupAssistantItem.TasksGeneric, featurePermissions.CanAccessTasks);
                    includeConditional(SetupAssistantItem.BillableHoursGeneric, featurePermissions.CanAccessBillable);
                    include(SetupAssistantItem.ManualModeGeneric);
                    include(SetupAssistantItem.PomodoroModeGeneric);
                    break;
            }

            // These seven items are appended for every intent, including one matched by no case,
            // and are still filtered by status.
            include(SetupAssistantItem.TagsGeneric);
            include(SetupAssistantItem.IdleDetectionGeneric);
            include(SetupAssistantItem.AutotrackerGeneric);
            include(SetupAssistantItem.MinitimerGeneric);
            include(SetupAssistantItem.ShortcutsGeneric);
            include(SetupAssistantItem.RemindersGeneric);
            include(SetupAssistantItem.MobileAppGeneric);

            return items;
        }

        /// <summary>
        /// With no card selected the state update returns at once; clearing the selection makes a
        /// second skip a no-op.
        /// </summary>
        private void skipItem()
        {
            markSkipped(selectedItem);
            selectedItem = null;
        }

        /// <summary>
        /// Tracks the selection before storing it, so every opened card is counted even if no
        /// action follows.
        /// </summary>
        private SetupAssistantItem openSetupCard(SetupAssistantItem item)
        {
            analyticsService.Track(new SetupAssistantItemSelectedEvent(item.Type));
            return selectedItem = item;
        }

        /// <summary>
        /// Types that complete immediately are marked before their action runs, so their state is
        /// saved even if the later await fails. The other types only open a dialog, view or
        /// preferences, and they are not marked here. The integer passed to openPreferences is the
        /// tab index for the preferences window. A type with no case does nothing.
        /// </summary>
        private async Task performAction()
        {
            if (selectedItem == null) return;

            switch (selectedItem.Type)
            {
                case SetupAssistantItemType.Projects:
                    await createProject();
                    break;
                case SetupAssistantItemType.ManualMode:
                    markCompleted(selectedItem);
                    await enableManualMode();
                    break;
                case SetupAssistantItemType.CalendarIntegration:
                    openPreferences(2, PreferencesWindowViewModel.Section.CalendarIntegration);
                    break;
                case SetupAssistantItemType.Tags:
                    await openTagsDropdown();
                    break;
                case SetupAssistantItemType.Tasks:
                    openPreferences(2);
                    break;
                case SetupAssistantItemType.Goals:
                    await createGoal();
                    break;
                case SetupAssistantItemType.Reports:
                    markCompleted(selectedItem);
                    await openReports();
                    break;
                case SetupAssistantItemType.Timeline:
                    openPreferences(1);
                    break;
                case SetupAssistantItemType.PomodoroMode:
                    markCompleted(selectedItem);
                    openPreferences(4);
                    await switchToPomodoroTabIfEnabled();
                    break;
                case SetupAssistantItemType.Shortcuts:
                    openPreferences(6);
                    break;
                case SetupAssistantItemType.Minitimer:
                    markCompleted(selectedItem);
                    await enableMinitimer();
                    break;
                case SetupAssistantItemType.Reminders:
                    openPreferences(3);
                    break;
                case SetupAssistantItemType.IdleDetection:
                    markCompleted(selectedItem);
                    openPreferences(1);
                    break;
                case SetupAssistantItemType.Favorites:
                    await createFavorite();
                    break;
                case SetupAssistantItemType.BillableHours:
                    markCompleted(selectedItem);
                    await openTasks();
                    break;
                case SetupAssistantItemType.Autotracker:
                case SetupAssistantItemType.MobileApp:
                    markCompleted(selectedItem);
                    break;
            }
        }

        private async Task switchToPomodoroTabIfEnabled()
        {
            // Comparing against true also covers preferences still being null, which gives null
            // and returns early.
            if (preferences.Value?.PomodoroSettings.IsEnabled != true) return;

            // Only the first value of the router's current view model is taken; nothing happens
            // unless it is the main view and it holds a Pomodoro tab.
            var currentRouterView = await rootViewModel.Router.CurrentViewModel.Take(1);
            if (currentRouterView is MainViewModel mainViewModel)
            {
                var pomodoroTab = mainViewModel.Tabs.OfType<PomodoroViewModel>().FirstOrDefault();
                if (pomodoroTab != null)
                {
                    mainViewModel.SelectedTab = pomodoroTab;
                }
            }
        }

        /// <summary>
        /// Opens the tag drop-down of the timer's editable entry, but only when the main view is
        /// the one on screen.
        /// </summary>
        private async Task openTagsDropdown()
        {
            var currentRouterView = await rootViewModel.Router.CurrentViewModel.Take(1);
            if (currentRouterView is MainViewModel mainViewModel)
            {
                mainViewModel.TimerViewModel.EditableTimeEntry.TagsDropDown.IsDropDownOpen.Accept(true);
            }
        }

        /// <summary>
        /// Waits for the goal dialog to close; the item's state is not changed here.
        /// </summary>
        private async Task createGoal()
        {
            await CreateGoalDialog.Handle(Unit.Default);
        }

        private async Task createFavorite()
        {
            await CreateFavoriteDialog.Handle(Unit.Default);
        }

        /// <summary>
        /// Only the start/stop input mode is set in the update, and the call waits for the update
        /// to finish.
        /// </summary>
        private async Task enableManualMode()
        {
            await interactorFactory.Preferences.Update(new EditPreferencesDto
            {
                TimeEntryStartStopInputMode = TimeEntryStartStopInputMode.Manual
            }).Execute();
        }

        /// <summary>
        /// Only the mini timer flag is set in the update.
        /// </summary>
        private async Task enableMinitimer()
        {
            await interactorFactory.Preferences.Update(new EditPreferencesDto
            {
                UseMiniTimer = true
            }).Execute();
        }

        /// <summary>
        /// Waits for the first replayed workspace list, then opens the project dialog for the
        /// current workspace with an empty string as its second input. A non-null result means a
        /// project was created, and the project drop-down of the timer entry is then opened on the
        /// main view.
        /// </summary>
        private async Task createProject()
        {
            var workspaces = await workspacesSubject.Take(1);
            var projectInput = CreateProjectViewModel.Input.Create(
                currentWorkspaceId.Value,
                "",
                workspaces,
                EntityCreationOrigin.SetupAssistant,
                EntityCreationAction.ButtonClick
            );

            var createdProject = await CreateProjectDialog.Handle(projectInput);
            if (createdProject != null)
            {
                var mainView = await rootViewModel.Router.CurrentViewModel.Take(1);
                if (mainView is MainViewModel mainViewModel)
                    mainViewModel.TimerViewModel.EditableTimeEntry.ProjectDropDown.IsDropDownOpen.Accept(true);
            }
        }

        /// <summary>
        /// Loads a signed-in preferences window at the given tab, optionally scrolled to a section,
        /// and pushes it out through OpenPreferences for the view to show.
        /// </summary>
        private void openPreferences(int selectedTabIndex, PreferencesWindowViewModel.Section? scrollToSection = null)
        {
            var preferences = rootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(
                new PreferencesWindowViewModel.Input(IsSignedIn: true, selectedTabIndex, scrollToSection)
            );
            openPreferencesRelay.Accept(preferences);
        }

        /// <summary>
        /// Fetches an authenticated reports link and hands it to OpenUrl; a null link is dropped by
        /// the WhereNotNull filter there.
        /// </summary>
        private async Task openReports()
        {
            var reportsUrl = await interactorFactory.Misc.GetAuthenticatedReportsLink(ExternalLinkElement.SetupAssistantShowReports).Execute();
            openUrl.Accept(reportsUrl);
        }

        /// <summary>
        /// Used by the billable hours card: it fetches the projects link, not a tasks page, and
        /// publishes it the same way.
        /// </summary>
        private async Task openTasks()
        {
            var projectsUrl = await interactorFactory.Misc.GetAuthenticatedProjectsLink(ExternalLinkElement.SetupAssistantManageProjects).Execute();
            openUrl.Accept(projectsUrl);
        }

        /// <summary>
        /// Turns the permission task into an observable; a MissingEntityException becomes false, so
        /// an unknown workspace hides the gated items, while other errors still propagate.
        /// </summary>
        private IObservable<bool> isFeatureAvailable(long workspaceId, Feature feature) =>
            interactorFactory.Workspaces.IsFeaturePermissionAvailable(workspaceId, feature).Execute()
                .ToObservable()
                .Catch<bool, MissingEntityException>(_ => Observable.Return(false))
                .DistinctUntilChanged();

        /// <summary>
        /// Reads the current state object, lets the action change it with the item type and the
        /// current time, then saves it; saving feeds the settings observable and rebuilds the
        /// lists. A null item changes nothing.
        /// </summary>
        private void updateSetupItemState(SetupAssistantItem item, Action<SetupItemsStateSettings, SetupAssistantItemType, DateTime> markAction)
        {
            if (item == null) return;

            var state = localSettings.SetupItemsState.CurrentValue;
            markAction(state, item.Type, timeService.CurrentDateTime.DateTime);
            localSettings.SetupItemsState.Save(state);
        }

        /// <summary>
        /// Gives the item a timestamp too, so a skipped item moves into the viewed list until the
        /// threshold passes.
        /// </summary>
        private void markSkipped(SetupAssistantItem item) =>
            updateSetupItemState(item, (state, type, timestamp) => state.MarkSkipped(type, timestamp));

        /// <summary>
        /// The completion event is tracked before the state update; it is called only from
        /// performAction, after that method's null check.
        /// </summary>
        private void markCompleted(SetupAssistantItem item)
        {
            analyticsService.Track(new SetupAssistantItemCompletedEvent(item.Type));
            updateSetupItemState(item, (state, type, timestamp) => state.MarkCompleted(type, timestamp));
        }
    }
}
