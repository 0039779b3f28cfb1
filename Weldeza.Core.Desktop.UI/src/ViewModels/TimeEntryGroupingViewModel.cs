/*
 * Builds the time entry list shown under the timer. It observes every entry visible to the user,
 * sets aside the running one, merges the stopped entries with suggestions sorted newest first, and
 * turns them into day headers, property groups and single rows, with summary, banner, tip and
 * goals rows on top whenever any entry exists. Expand and collapse state lives in groupStates as
 * the row view models of the last list. Commands change IsExpanded on those rows and push the set
 * again, which rebuilds and republishes the list through TimeEntries. Every row shares the two
 * command bundles for continue, delete, pin, split, shortcut, autotrack rule, suggestion responses
 * and edit, while a timer loop keeps the running entry's day total current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DesktopShortcuts;
using Weldeza.Shared.Models.EqualityComparers;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Favorite = Weldeza.Shared.Models.Favorite;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TimeEntryGroupingViewModel : IActivatableViewModel
    {
        /// <summary>
        /// Pairs the stopped entries with the one running entry. Running is null when nothing runs;
        /// splitIntoRunningAndNonRunningEntries produces it.
        /// </summary>
        private record TimeEntriesCollection(IEnumerable<TimeEntry> NonRunning, TimeEntry Running);

        /// <summary>
        /// Carries edit dialog inputs out through EditTimeEntry. Both the running-entry guard and
        /// the rows' edit command feed it.
        /// </summary>
        private readonly Subject<EditTimeEntryDialogViewModelInput> editTimeEntry;

        private readonly RootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ITimeService timeService;
        private readonly IDesktopShortcutsService desktopShortcutsService;
        private TimeEntryByDateGroupCommands timeEntryByDateGroupCommands;
        private TimeEntryByPropertiesGroupCommands timeEntryByPropertiesGroupCommands;

        /// <summary>
        /// Holds the last published list and starts empty, so a command used before the first
        /// emission works on no rows. The commands read it to rebuild expand state, and the header
        /// duration loop reads it to find the running day.
        /// </summary>
        private readonly BehaviorSubject<IList<IGroupViewModel>> timeEntriesLatest;
        /// <summary>
        /// Holds rows carrying IsExpanded. Freshly built rows are looked up here by equality, so a
        /// rebuilt row takes the state of an equal row from the previous list. Each OnNext feeds
        /// the CombineLatest below and triggers a full rebuild.
        /// </summary>
        private readonly BehaviorSubject<HashSet<IGroupViewModel>> groupStates;
        /// <summary>
        /// Is null until entries first arrive and whenever nothing runs. The continue guard and the
        /// header loop read Value synchronously.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry;

        private readonly SummaryTotalViewModel summaryTotalViewModel;
        private readonly CallToActionViewModel callToActionViewModel;
        private readonly AlertBannerViewModel alertBannerViewModel;
        private readonly GoalsViewModel goalsViewModel;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public IObservable<IList<IGroupViewModel>> TimeEntries { get; }

        public IObservable<EditTimeEntryDialogViewModelInput> EditTimeEntry { get; }

        /// <summary>
        /// Restores focus when a new list arrives. The collapse-to-parent command moves it.
        /// </summary>
        public BehaviorRelay<IGroupViewModel> FocusedItem { get; }

        public DeleteTimeEntryDialogInteraction DeleteTimeEntryDialog { get; }

        public FavoriteMissingDescriptionAndProjectDialogInteraction FavoriteMissingDescriptionAndProjectDialog { get; }

        public FavoriteAlreadyExistsDialogInteraction FavoriteAlreadyExistsDialog { get; }

        public SplitTimeEntryRestrictionDialogInteraction SplitTimeEntryRestrictionDialog { get; }

        public ViewModelInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput> OpenSplitDialog { get; }

        public TimeEntryGroupingViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            ITimeService timeService,
            IDesktopShortcutsService desktopShortcutsService,
            ITimeEntrySuggestionsService timeEntrySuggestionsService,
            ViewModelActivator parentActivator)
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.timeService = timeService;
            this.desktopShortcutsService = desktopShortcutsService;

            editTimeEntry = new Subject<EditTimeEntryDialogViewModelInput>();
            timeEntriesLatest = new BehaviorSubject<IList<IGroupViewModel>>(new List<IGroupViewModel>());
            groupStates = new BehaviorSubject<HashSet<IGroupViewModel>>(new HashSet<IGroupViewModel>());
            runningTimeEntry = new BehaviorSubject<TimeEntry>(null);

            EditTimeEntry = editTimeEntry.AsObservable();
            TimeEntries = timeEntriesLatest.AsObservable();
            FocusedItem = new BehaviorRelay<IGroupViewModel>(null);
            DeleteTimeEntryDialog = new DeleteTimeEntryDialogInteraction();
            FavoriteMissingDescriptionAndProjectDialog = new FavoriteMissingDescriptionAndProjectDialogInteraction();
            FavoriteAlreadyExistsDialog = new FavoriteAlreadyExistsDialogInteraction();
            SplitTimeEntryRestrictionDialog = new SplitTimeEntryRestrictionDialogInteraction();
            // Is created through the root view model, unlike the dialog interactions above, which
            // are constructed here.
            OpenSplitDialog = rootViewModel.CreateInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput>();

            summaryTotalViewModel = rootViewModel.Load<SummaryTotalViewModel>();
            callToActionViewModel = rootViewModel.Load<CallToActionViewModel>();
            alertBannerViewModel = rootViewModel.Load<AlertBannerViewModel>();
            goalsViewModel = rootViewModel.Load<GoalsViewModel>();

            // Flips the given row inside a copy of the current list, and the whole list becomes
            // the new state set.
            var collapseExpand = new RelayCommand<IGroupViewModel>(group =>
                groupStates.OnNext(getExpandedGroups(timeEntriesLatest.Value, (group, !group.IsExpanded))));
            // Only day headers change here; property groups keep whatever state they had.
            var collapseExpandAll = new RelayCommand<bool>(isExpanded =>
                groupStates.OnNext(collapseExpandAllDays(timeEntriesLatest.Value, isExpanded)));
            var expand = new RelayCommand<IGroupViewModel>(group =>
                groupStates.OnNext(getExpandedGroups(timeEntriesLatest.Value, (group, true))));
            // Left on an entry collapses its own group when it is an open group, otherwise the
            // group or day that holds it, and moves the focus there.
            var collapseCurrentOrParentGroup = new RelayCommand<TimeEntryByPropertiesGroupViewModel>(item =>
            {
                // For example, an open group of three entries collapses itself, while a single
                // entry or a closed group looks upward for its open group or its day. A null
                // result leaves both state and focus unchanged.
                var group = item.IsExpanded && item.TimeEntriesCount > 1
                    ? item
                    : findNearestParentGroup(item, timeEntriesLatest.Value);
                if (group == null) return;
                groupStates.OnNext(getExpandedGroups(timeEntriesLatest.Value, (group, false)));
                FocusedItem.Accept(group);
            });

            // Both bundles are built once and handed to every row created later, so the row
            // buttons act through this view model's subjects and dialogs.
            timeEntryByDateGroupCommands = new TimeEntryByDateGroupCommands(collapseExpand, collapseExpandAll);
            timeEntryByPropertiesGroupCommands = new TimeEntryByPropertiesGroupCommands(
                collapseExpand,
                new RelayCommand<TimeEntryByPropertiesGroupViewModel>(continueTimeEntry),
                collapseExpandAll,
                createRemoveTimeEntryCommand(false),
                createRemoveTimeEntryCommand(true),
                ReactiveCommand.CreateFromTask<TimeEntryByPropertiesGroupViewModel>(pinAsFavorite),
                ReactiveCommand.CreateFromTask<TimeEntryByPropertiesGroupViewModel>(splitTimeEntry),
                new RelayCommand<TimeEntryByPropertiesGroupViewModel>(createDesktopShortcut),
                new RelayCommand<TimeEntryByPropertiesGroupViewModel>(addAsAutoTrackerRule),
                expand,
                collapseCurrentOrParentGroup,
                new RelayCommand<TimeEntryByPropertiesGroupViewModel>(suggestion => processTimeEntrySuggestionResult(suggestion, true)),
                new RelayCommand<TimeEntryByPropertiesGroupViewModel>(suggestion => processTimeEntrySuggestionResult(suggestion, false)),
                new RelayCommand<EditTimeEntryDialogViewModelInput>(editTimeEntry.OnNext));

            // The list is shown while the list screen is.
            parentActivator.Activated.Subscribe(_ => Activator.Activate());
            parentActivator.Deactivated.Subscribe(_ => Activator.Deactivate());

            this.WhenActivated(disposable =>
            {
                // The banner and tip rows have no view of their own to activate them, so they
                // are active while the list is.
                alertBannerViewModel.Activator.Activate().DisposeWith(disposable);
                callToActionViewModel.Activator.Activate().DisposeWith(disposable);

                // The split result is used twice below: once to publish the running entry and once
                // to build the list from the stopped entries.
                var allTimeEntries = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                    .Select(splitIntoRunningAndNonRunningEntries);

                allTimeEntries
                    .Select(entries => entries.Running)
                    .Subscribe(runningTimeEntry.OnNext)
                    .DisposeWith(disposable);

                // Preferences supply the collapse mode, the formats and the display mode. The
                // CombineLatest chain emits only after every source has emitted, which is why
                // suggestions start with an empty sequence; otherwise the list would wait for the
                // first suggestions.
                var preferences = interactorFactory.Preferences.ObserveChanges().Execute();

                // The running entry is shown by the timer, so the list holds the stopped entries
                // and the suggestions.
                allTimeEntries
                    .CombineLatest(
                        timeEntrySuggestionsService.TimeEntrySuggestions.StartWith(Enumerable.Empty<TimeEntrySuggestion>()),
                        (entries, suggestions) => mergeWithSuggestions(entries.NonRunning, suggestions))
                    .CombineLatest(
                        groupStates,
                        preferences,
                        interactorFactory.Workspaces.ObserveWorkspacesWithFeature(Feature.Favorites).Execute(),
                        interactorFactory.Workspaces.ObserveWorkspacesWithFeature(Feature.SplitTimeEntry).Execute(),
                        (entries, states, p, withFavorites, withSplit) => convertToGroupedTimeEntryList(
                            entries,
                            states,
                            timeEntryByDateGroupCommands,
                            timeEntryByPropertiesGroupCommands,
                            p,
                            timeService.CurrentDateTime,
                            withFavorites,
                            withSplit,
                            p.TimeEntryDisplayMode,
                            summaryTotalViewModel,
                            callToActionViewModel,
                            alertBannerViewModel,
                            goalsViewModel))
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Subscribe(list =>
                    {
                        // The matching row in the new list is marked focused before the list is
                        // published, so the view gets the list with focus already set.
                        focusGroupItem(list, FocusedItem.Value);
                        timeEntriesLatest.OnNext(list);
                    })
                    .DisposeWith(disposable);

                // Takes a delegate rather than a value, so each evaluation reads the running entry
                // current at that moment; the loop lives as long as the activation.
                addRunningEntryDurationToDailyTotal(() => runningTimeEntry.Value, timeService, timeEntriesLatest)
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Empty input gives an empty list and a null running entry. If more than one entry reports
        /// IsRunning, the last one wins, and the earlier ones appear in neither part.
        /// </summary>
        private TimeEntriesCollection splitIntoRunningAndNonRunningEntries(IEnumerable<TimeEntry> allEntries)
        {
            TimeEntry runningEntry = null;
            IList<TimeEntry> nonRunningEntries = new List<TimeEntry>();

            foreach (var entry in allEntries)
            {
                if (entry.IsRunning)
                    runningEntry = entry;

                else nonRunningEntries.Add(entry);
            }

            return new TimeEntriesCollection(nonRunningEntries, runningEntry);
        }

        /// <summary>
        /// Nothing happens while the running entry lacks required fields. A row holding several
        /// entries continues its first id with the group button mode; for a group of 3, that is
        /// TimeEntryIds.First() with TimeEntriesGroupContinueButton.
        /// </summary>
        private void continueTimeEntry(TimeEntryByPropertiesGroupViewModel te)
        {
            if (preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields())
                return;

            var continueMode = te.TimeEntriesCount > 1
                ? ContinueTimeEntryMode.TimeEntriesGroupContinueButton
                : ContinueTimeEntryMode.SingleTimeEntryContinueButton;
            interactorFactory.TimeEntries.Continue(te.TimeEntryIds.First(), continueMode).Execute();
        }

        /// <summary>
        /// Returns true and opens the editor on the running entry with the timer message when a
        /// required field is missing. A null running entry, or one with all fields filled, returns
        /// false and lets the caller go on.
        /// </summary>
        private bool preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields()
        {
            if (runningTimeEntry.Value?.IsAnyRequiredFieldMissing() == true)
            {
                var input = new EditTimeEntryDialogViewModelInput(
                    runningTimeEntry.Value,
                    new long[]{},
                    false,
                    EditTimeEntryUiElement.None,
                    EditTimeEntryDialogMode.EditExistingTimeEntry,
                    true,
                    null,
                    true,
                    Resources.TimerCantBeStopped);
                    
                editTimeEntry.OnNext(input);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only rows whose entry is a TimeEntrySuggestion save a response; the accept and reject
        /// commands pass true and false, and other rows return without acting.
        /// </summary>
        private async Task processTimeEntrySuggestionResult(TimeEntryByPropertiesGroupViewModel suggestion, bool isAccepted)
        {
            if (!(suggestion.TimeEntry is TimeEntrySuggestion timeEntrySuggestion))
                return;

            await interactorFactory.TimeEntrySuggestions.SaveResponse(suggestion.TimeEntry as TimeEntrySuggestion, isAccepted).Execute();
        }

        /// <summary>
        /// The duration is computed at the current time, so a running entry is measured up to now.
        /// A duration below MinSplitTimeEntryDuration shows the restriction dialog; otherwise the
        /// split dialog opens without waiting for its result.
        /// </summary>
        private async Task splitTimeEntry(TimeEntryByPropertiesGroupViewModel viewModel)
        {
            var timeEntryDuration = viewModel.TimeEntry.GetOrCalculateDuration(timeService.CurrentDateTime);

            if (timeEntryDuration < Constants.MinSplitTimeEntryDuration)
            {
                await SplitTimeEntryRestrictionDialog.Handle();
                return;
            }
            
            var input = new SplitTimeEntryDialogViewModelInput(viewModel.TimeEntry, SplitTimeEntryOrigin.ListItemMenu);
            OpenSplitDialog.Handle(input).Subscribe();
        }

        /// <summary>
        /// Builds the two delete commands, which differ only in the origin reported for the context
        /// menu or the keyboard shortcut.
        /// </summary>
        private RelayCommand<TimeEntryByPropertiesGroupViewModel> createRemoveTimeEntryCommand(bool isKeyboardAction)
            => new RelayCommand<TimeEntryByPropertiesGroupViewModel>(async te =>
            {
                // The confirmation is asked only when ShouldShowDeleteTimeEntryMessage says so,
                // passing the number of ids. A false or null answer cancels, since
                // GetValueOrDefault turns null into false.
                if (TimeEntryGroupExtensions.ShouldShowDeleteTimeEntryMessage(te, new CurrentTimeProvider(() => timeService.CurrentDateTime)) &&
                    !(await DeleteTimeEntryDialog.Handle(te.TimeEntryIds.Length)).GetValueOrDefault())
                        return;

                TimeEntryDeleteOrigin origin;

                if (isKeyboardAction)
                {
                    origin = te.IsTimeEntryGroup
                        ? TimeEntryDeleteOrigin.KeyboardShortcutGroup
                        : TimeEntryDeleteOrigin.KeyboardShortcutSingle;
                }
                else
                {
                    origin = te.IsTimeEntryGroup
                        ? TimeEntryDeleteOrigin.ListContextMenuGroup
                        : TimeEntryDeleteOrigin.ListContextMenuSingle;
                }

                // Deletes every id behind the row at once, passing the row's total duration.
                interactorFactory.TimeEntries.Delete(te.TimeEntryIds, origin, te.Duration).Execute();
            });

        /// <summary>
        /// Builds the favorite from the row's entry. Any failed result goes to the dialog mapping
        /// below; success needs nothing more.
        /// </summary>
        private async Task pinAsFavorite(TimeEntryByPropertiesGroupViewModel viewModel)
        {
            var favoriteDto = CreateFavoriteDto.FromTimeEntry(
                viewModel.TimeEntry,
                FavoriteCreationOrigin.PinAsFavoriteList);

            var result = await interactorFactory.Favorites.Create(favoriteDto).Execute();

            if (result.IsSuccess) return;

            await handleFavoriteCreationError(result);
        }

        /// <summary>
        /// Shows one dialog per known failure and returns that dialog's answer. Any other error
        /// returns null with no dialog.
        /// </summary>
        private async Task<bool?> handleFavoriteCreationError(Result<Favorite, CreateFavoriteFailure> result)
        {
            switch (result.Error)
            {
                case CreateFavoriteFailure.EmptyFavorite:
                    return await FavoriteMissingDescriptionAndProjectDialog.Handle();

                case CreateFavoriteFailure.FavoriteAlreadyExists:
                    return await FavoriteAlreadyExistsDialog.Handle();

                default:
                    return default;
            }
        }

        /// <summary>
        /// Text fields come from the row as displayed. Workspace, organization and tags come from
        /// the entry and are null when the row has no entry or the entry has no workspace.
        /// </summary>
        private void createDesktopShortcut(TimeEntryByPropertiesGroupViewModel viewModel)
        {
            var description = viewModel.Description;
            var project = viewModel.Project;
            var task = viewModel.Task;
            var client = viewModel.Client;
            var workspace = viewModel.TimeEntry?.Workspace?.Name;
            var organization = viewModel.TimeEntry?.Workspace?.Organization?.Name;
            var tags = viewModel.TimeEntry?.Tags.Select(t => t.Name);

            var shortcut = DesktopShortcut.FromTimeEntry(
                description, project, task, client, workspace, organization, tags, viewModel.IsBillable);

            desktopShortcutsService.CreateShortcut(shortcut);
        }

        /// <summary>
        /// Nothing happens when the root has no autotrack button view model, because of the
        /// null-conditional access.
        /// </summary>
        private void addAsAutoTrackerRule(TimeEntryByPropertiesGroupViewModel viewModel)
        {
            rootViewModel
                .AutoTrackButtonViewModel?
                .ShowAutotrackingInfoDialog
                .Execute(viewModel.TimeEntry)
                .Subscribe();
        }

        /// <summary>
        /// Assumes the entries arrive newest first, as mergeWithSuggestions sorts them. LINQ
        /// GroupBy keeps the order in which keys first appear, so days come newest first, each as a
        /// header followed by its rows when expanded.
        /// </summary>
        private static IList<IGroupViewModel> convertToGroupedTimeEntryList(
            IEnumerable<TimeEntry> timeEntries,
            HashSet<IGroupViewModel> groupStates,
            TimeEntryByDateGroupCommands timeEntryByDateGroupCommands,
            TimeEntryByPropertiesGroupCommands timeEntryByPropertiesGroupCommands,
            Preferences preferences,
            DateTimeOffset currentDateTime,
            HashSet<long> workspacesWithFavoritesAvailable,
            HashSet<long> workspacesWithSplitTimeEntryAvailable,
            TimeEntryDisplayMode displayMode,
            SummaryTotalViewModel summaryTotalViewModel,
            CallToActionViewModel callToActionViewModel,
            AlertBannerViewModel alertBannerViewModel,
            GoalsViewModel goalsViewModel)
        {
            // Builds a standalone row for each entry when collapsing is off.
            TimeEntryByPropertiesGroupViewModel toSingleItemGroupViewModel(TimeEntry t)
                => t.ToSingleTimeEntryViewModel(
                    timeEntryByPropertiesGroupCommands,
                    preferences.DurationFormat,
                    preferences.TimeOfDayFormat,
                    false,
                    workspacesWithFavoritesAvailable.Contains(t.WorkspaceId),
                    workspacesWithSplitTimeEntryAvailable.Contains(t.WorkspaceId),
                    displayMode);

            // Builds the same row flagged true, used for the children shown under an expanded
            // property group.
            TimeEntryByPropertiesGroupViewModel toSingleCollapsedItemViewModel(TimeEntry t)
                => t.ToSingleTimeEntryViewModel(
                    timeEntryByPropertiesGroupCommands,
                    preferences.DurationFormat,
                    preferences.TimeOfDayFormat,
                    true,
                    workspacesWithFavoritesAvailable.Contains(t.WorkspaceId),
                    workspacesWithSplitTimeEntryAvailable.Contains(t.WorkspaceId),
                    displayMode);

            // Turns one set of entries with matching properties into a group row. Split is offered
            // only when that set has a single entry, and child rows follow only when
            // isTimeEntryGroupExpanded allows.
            IEnumerable<IGroupViewModel> groupToItemViewModel(IGrouping<TimeEntry, TimeEntry> g)
            {
                return g.FlattenGroup(
                    modelGroup => modelGroup.ToTimeEntryGroupViewModel(
                        timeEntryByPropertiesGroupCommands,
                        preferences.DurationFormat,
                        preferences.TimeOfDayFormat,
                        workspacesWithFavoritesAvailable.Contains(modelGroup.Key.WorkspaceId),
                        modelGroup.Count() <= 1 && workspacesWithSplitTimeEntryAvailable.Contains(modelGroup.Key.WorkspaceId),
                        displayMode),
                    vmGroup => isTimeEntryGroupExpanded(groupStates, g, vmGroup),
                    entries => entries.Select(toSingleCollapsedItemViewModel));
            }

            IEnumerable<IGroupViewModel> convertTimeEntries(IEnumerable<TimeEntry> timeEntryModels)
            {
                IEnumerable<IGroupViewModel> viewModels;

                // With collapsing off, every entry is its own row. Otherwise, entries equal in all
                // but their time parts share one group row.
                if (preferences.CollapseTimeEntries == false)
                {
                    viewModels = timeEntryModels.Apply(te => te.Select(toSingleItemGroupViewModel));
                }
                else
                {
                    viewModels = timeEntryModels
                        .Apply(groupByTimeEntryProperties)
                        .SelectMany(groupToItemViewModel);
                }

                return viewModels;
            }

            // A day header is followed by its converted entries unless its stored state says
            // collapsed.
            IEnumerable<IGroupViewModel> dateGroupToItemViewModel(IGrouping<DateTime, TimeEntry> g)
                => g.FlattenGroup(modelGroup => modelGroup.ToDayGroupViewModel(timeEntryByDateGroupCommands, currentDateTime),
                    vmGroup => isDayGroupExpanded(groupStates, vmGroup),
                    convertTimeEntries);

            // The extra rows sit above the days in this fixed order and vanish when there is
            // nothing to show, suggestions included.
            var extraGroups = timeEntries.Any()
                ? new IGroupViewModel[]
                {
                    summaryTotalViewModel,
                    alertBannerViewModel,
                    callToActionViewModel,
                    goalsViewModel
                }
                : Array.Empty<IGroupViewModel>();

            // Days are keyed by the local date of each entry's start.
            var groupedItems = timeEntries
                .GroupBy(te => te.Start.LocalDateTime.Date)
                .SelectMany(dateGroupToItemViewModel);

            var result = extraGroups.Concat(groupedItems).ToList();

            return result;
        }

        /// <summary>
        /// Three checks must pass: an equal row is stored, it is marked expanded, and more than one
        /// entry sits behind it. So a new group starts collapsed, and a single-entry group never
        /// expands.
        /// </summary>
        private static bool isTimeEntryGroupExpanded(HashSet<IGroupViewModel> groupStates, IEnumerable<TimeEntry> teGroup, IGroupViewModel uiGroup)
        {
            return groupStates.TryGetValue(uiGroup, out var storedState)
                   && storedState.IsExpanded
                   && teGroup.Count() > 1;
        }
        
        /// <summary>
        /// The inverse test makes days expanded by default. Only a stored header marked explicitly
        /// collapsed hides its entries.
        /// </summary>
        private static bool isDayGroupExpanded(HashSet<IGroupViewModel> groupStates, IGroupViewModel uiGroup)
            => !(groupStates.TryGetValue(uiGroup, out var storedState) && storedState.IsExpanded == false);

        /// <summary>
        /// The comparer ignores time components, and each group's key is its first entry, which is
        /// the newest because of the input order.
        /// </summary>
        private static IEnumerable<IGrouping<TimeEntry, TimeEntry>> groupByTimeEntryProperties(IEnumerable<TimeEntry> timeEntries)
            => timeEntries.GroupBy(te => te, TimeEntryWithoutTimeComponentsEqualityComparer.Instance);

        /// <summary>
        /// Copies the whole current list into the new state set. It then sets IsExpanded on the
        /// stored instance equal to the changed row, mutating that row object itself. A null item
        /// returns the copy unchanged.
        /// </summary>
        private static HashSet<IGroupViewModel> getExpandedGroups(IEnumerable<IGroupViewModel> timeEntries,
            (IGroupViewModel item, bool isExpanded) changedGroup)
        {
            var expanded = timeEntries.ToHashSet();

            if (changedGroup.item == null)
                return expanded;

            if (expanded.TryGetValue(changedGroup.item, out var item))
                item.IsExpanded = changedGroup.isExpanded;

            return expanded;
        }

        /// <summary>
        /// Every day header in the current list gets the same value, and the list becomes the new
        /// state set.
        /// </summary>
        private static HashSet<IGroupViewModel> collapseExpandAllDays(IEnumerable<IGroupViewModel> timeEntries, bool isExpanded)
        {
            var expanded = timeEntries.ToHashSet();

            expanded.OfType<TimeEntryByDateGroupViewModel>().ForEach(group => group.IsExpanded = isExpanded);

            return expanded;
        }

        /// <summary>
        /// For each published list, finds the header for the running entry's day. ReemitEvery is
        /// given a one-second interval. Emissions with no running entry or no matching header are
        /// dropped; the rest add elapsed time to the header's stored Duration.
        /// </summary>
        private static IDisposable addRunningEntryDurationToDailyTotal(
            Func<TimeEntry> getRunningTimeEntry,
            ITimeService timeService,
            IObservable<IList<IGroupViewModel>> timeEntriesLatest)
        {
            return timeEntriesLatest
                .Select(list => (findDateHeaderWithRunningEntry(getRunningTimeEntry(), list), getRunningTimeEntry()))
                .ReemitEvery(TimeSpan.FromSeconds(1))
                .Where(tuple => tuple.Item2 != null && tuple.Item1 != null)
                .Select(headerWithRunningEntry =>
                    (headerWithRunningEntry.Item1,
                        calculateNewDateHeaderDuration(
                            headerWithRunningEntry.Item1.Duration, headerWithRunningEntry.Item2, timeService.CurrentDateTime)))
                .Subscribe(updateDurationHeader);
        }

        /// <summary>
        /// Leaves the header untouched when the text has not changed.
        /// </summary>
        private static void updateDurationHeader((TimeEntryByDateGroupViewModel Header, string Duration) tuple)
        {
            if (tuple.Header.DurationString == tuple.Duration)
                return;

            tuple.Header.DurationString = tuple.Duration;
        }

        /// <summary>
        /// Relies on headers appearing newest first, so the first header dated on or before the
        /// running day is that day or an earlier one. Only an exact date match is returned: if the
        /// running entry started today but the newest header is yesterday, yesterday passes the
        /// filter but fails the equality, and no header is updated.
        /// </summary>
        private static TimeEntryByDateGroupViewModel findDateHeaderWithRunningEntry(
            TimeEntry runningTimeEntry,
            IEnumerable<IGroupViewModel> groups)
        {
            if (runningTimeEntry == null)
                return null;

            var runningTimeEntryDay = runningTimeEntry.Start.LocalDateTime.Date;
            var newestHeaderApplicableForRunningTimeEntry = groups
                .OfType<TimeEntryByDateGroupViewModel>()
                .FirstOrDefault(h => h.Date <= runningTimeEntryDay);

            return newestHeaderApplicableForRunningTimeEntry != null
                && newestHeaderApplicableForRunningTimeEntry.Date == runningTimeEntryDay
                ? newestHeaderApplicableForRunningTimeEntry
                : null;
        }

        /// <summary>
        /// Looks first for an open property group with several entries in the same group as the
        /// item. Failing that, it takes the day header of the same group; both searches take the
        /// first match in list order.
        /// </summary>
        private static IGroupViewModel findNearestParentGroup(TimeEntryByPropertiesGroupViewModel item, IList<IGroupViewModel> groups)
        {
            IGroupViewModel firstGroup = groups
                .OfType<TimeEntryByPropertiesGroupViewModel>()
                .FirstOrDefault(group => group.IsFromSameGroup(item) && group.TimeEntriesCount > 1 && group.IsExpanded);

            firstGroup ??= groups
                .OfType<TimeEntryByDateGroupViewModel>()
                .FirstOrDefault(group => group.IsFromSameGroup(item));

            return firstGroup;
        }

        /// <summary>
        /// Nothing is focused when there was no previous focus. An equal row takes the focus,
        /// except an expanded day header, which hands it to the first entry row of its day.
        /// </summary>
        private static void focusGroupItem(IList<IGroupViewModel> timeEntries, IGroupViewModel previousFocusedItem)
        {
            if (previousFocusedItem == null)
                return;

            var firstMatchedItem = timeEntries.FirstOrDefault(te => te.Equals(previousFocusedItem));

            if (firstMatchedItem is TimeEntryByDateGroupViewModel dayGroup && firstMatchedItem.IsExpanded)
            {
                firstMatchedItem = timeEntries.OfType<TimeEntryByPropertiesGroupViewModel>()
                    .FirstOrDefault(te => te.IsFromSameGroup(dayGroup));
            }

            // Applies when no equal row exists, for example after the focused entry was folded
            // into a group. It then falls back to the last row in the same group, and if nothing
            // matches, focus is lost.
            firstMatchedItem ??= timeEntries.LastOrDefault(te => te.IsFromSameGroup(previousFocusedItem));

            if (firstMatchedItem != null)
                firstMatchedItem.IsFocused = true;
        }

        /// <summary>
        /// For example, a header Duration of 2 h with a running entry started 30 min ago gives 2 h
        /// 30 min, formatted by ToHoursAndMinutesDuration.
        /// </summary>
        private static string calculateNewDateHeaderDuration(TimeSpan originalDuration, TimeEntry runningEntry, DateTimeOffset now)
            => (originalDuration + (now - runningEntry.Start)).ToHoursAndMinutesDuration();

        /// <summary>
        /// Suggestions are mixed with real entries and sorted by start, newest first, which the day
        /// grouping and header lookup above depend on.
        /// </summary>
        private static IOrderedEnumerable<TimeEntry> mergeWithSuggestions(IEnumerable<TimeEntry> timeEntries, IEnumerable<TimeEntrySuggestion> suggestions)
            => timeEntries
                .Concat(suggestions)
                .OrderByDescending(te => te.Start);
    }
}
