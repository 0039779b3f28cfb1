/*
 * Turns what the user types into a time entry description into a keyboard- and mouse-driven
 * autocomplete dropdown. Open state, focused row, shown rows and expanded project ids live in
 * BehaviorSubjects that the constructor's pipelines read and write. Activation starts the search:
 * while the dropdown is open, each description is parsed and searched, and the result is grouped
 * into rows for time entry, project or tag mode and published on the main scheduler. A selection
 * by Select key or mouse clears focus and closes the dropdown. Toggling a project's expansion
 * regroups the last results without a new search.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;
using Weldeza.Shared.Models.DropDowns;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description
{
    public class DescriptionDropDownViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        /// <summary>
        /// Single source of the open state; every open or close in this class goes through OnNext
        /// here.
        /// </summary>
        private readonly BehaviorSubject<bool> isDropDownOpen = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Rows currently shown; read synchronously through Value when moving focus and toggling
        /// projects.
        /// </summary>
        private readonly BehaviorSubject<ImmutableList<IDescriptionDropDownItemViewModel>> results
            = new BehaviorSubject<ImmutableList<IDescriptionDropDownItemViewModel>>(ImmutableList<IDescriptionDropDownItemViewModel>.Empty);

        /// <summary>
        /// Null means no row is focused; it is reset whenever the dropdown closes or an item is
        /// selected.
        /// </summary>
        private readonly BehaviorSubject<int?> focusedIndex = new BehaviorSubject<int?>(null);
        /// <summary>
        /// Ids of projects whose tasks are listed under them in time entry mode; each toggle pushes
        /// a new value, which re-runs grouping on the last results.
        /// </summary>
        private readonly BehaviorSubject<HashSet<long>> expandedProjects = new BehaviorSubject<HashSet<long>>(new HashSet<long>());
        private readonly DescriptionDropDownDescriptionParser parser = new DescriptionDropDownDescriptionParser();
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Given to every row view model so that clicks on rows join the keyboard selections in
        /// ItemSelected.
        /// </summary>
        private readonly Relay<IDescriptionDropDownItemViewModel> mouseItemSelected = new Relay<IDescriptionDropDownItemViewModel>();
        private readonly IInteractorFactory interactorFactory;
        private readonly RelayCommand<long> toggleProjectExpansionCommand;

        public IObservable<bool> IsDropDownOpen { get; }

        public IObservable<ImmutableList<IDescriptionDropDownItemViewModel>> Results { get; }

        public BehaviorRelay<DropDownKeyboardOperation> KeyPressed { get; }

        public IObservable<int> FocusedIndex { get; }

        public IObservable<Unit> ResetScrollToTop { get; }

        public IObservable<IDescriptionDropDownItemViewModel> ItemSelected { get; }

        [ObservableAsProperty]
        public bool HasMultipleWorkspaces { get; }

        /// <summary>
        /// Assigned in onActivated, so it stays null until the view model is first activated.
        /// </summary>
        public IObservable<DescriptionDropDownMode> DropDownMode { get; private set; }

        public IObservable<string> CreateNewButtonCaption { get; private set; }

        public IObservable<bool> HasFocusedItem { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public BehaviorRelay<string> Description { get; } = new BehaviorRelay<string>("");

        public Relay TryOpeningDropDown { get; } = new Relay();

        public DescriptionDropDownViewModel(ISchedulerProvider schedulerProvider, IInteractorFactory interactorFactory)
        {
            this.schedulerProvider = schedulerProvider;
            this.interactorFactory = interactorFactory;

            Results = results.AsObservable();
            KeyPressed = new BehaviorRelay<DropDownKeyboardOperation>(DropDownKeyboardOperation.None);
            toggleProjectExpansionCommand = new RelayCommand<long>(toggleProjectExpansion);

            // ShareReplay(1) lets the later WhereLatestFrom checks see the current open state even
            // if they subscribe after it was set.
            IsDropDownOpen = isDropDownOpen
                .ObserveOn(schedulerProvider.MainScheduler)
                .ShareReplay(1);

            // Down on a closed dropdown opens it rather than moving focus.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Down)
                .WhereLatestFrom(IsDropDownOpen, CommonFunctions.IsFalse)
                .Subscribe(_ => isDropDownOpen.OnNext(true));

            // True only while more than one workspace exists.
            interactorFactory.Workspaces.ObserveChanges().Execute()
                .Select(workspaces => workspaces.Count > 1)
                .ToPropertyEx(this, x => x.HasMultipleWorkspaces);

            TryOpeningDropDown
                .WhereLatestFrom(IsDropDownOpen, CommonFunctions.IsFalse)
                .Subscribe(_ => isDropDownOpen.OnNext(true));

            // Closing drops the focus, so reopening starts navigation fresh.
            IsDropDownOpen
                .Where(CommonFunctions.IsFalse)
                .Subscribe(_ => focusedIndex.OnNext(null));

            // Up and Down move focus only while the dropdown is open and has rows. With no focus,
            // the start index lies just past the end the key moves from: with 5 rows, Up starts
            // from 5 and Down from -1. updateFocusedItemOrDefault clamps the found index to the
            // list and updates the rows before the index is pushed again.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Down
                        || op == DropDownKeyboardOperation.Up)
                .WhereLatestFrom(IsDropDownOpen)
                .WhereLatestFrom(results, (_, results) => !results.IsEmpty)
                .WithLatestFrom(focusedIndex, results,
                    (op, index, items) => items.FindNextItemToFocus(op, index
                        ?? (op == DropDownKeyboardOperation.Up
                        ? items.Count
                        : -1)))
                .Do(index => updateFocusedItemOrDefault(index, results.Value))
                .WhereNotNull()
                .Subscribe(focusedIndex.OnNext);

            // Emits once for every close so the view can scroll back to the top.
            ResetScrollToTop = IsDropDownOpen.Where(isOpen => !isOpen).SelectUnit();

            // Nulls are filtered out, so views learn about a cleared focus only through
            // HasFocusedItem.
            FocusedIndex = focusedIndex.WhereHasValue().DistinctUntilChanged();

            HasFocusedItem = focusedIndex.Select(index => index != null);

            // Close sets the open state to false without checking whether the dropdown was open.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Close)
                .SelectValue(false)
                .Subscribe(isDropDownOpen);

            // Select with the dropdown open and no focused row closes the dropdown without
            // selecting anything. A focused index outside the current rows yields no item and is
            // dropped. Share keeps the DoIf side effect from running once per subscriber.
            ItemSelected = KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Select)
                .WhereLatestFrom(IsDropDownOpen)
                .SelectLatestFrom(focusedIndex)
                .DoIf(index => !index.HasValue, _ => isDropDownOpen.OnNext(false))
                .WhereHasValue()
                .WithLatestFrom(results, getItemOrDefault)
                .WhereNotNull()
                .Merge(mouseItemSelected)
                .Share();

            ItemSelected
                .Subscribe(_ =>
                {
                    // Clearing focus before closing leaves no stale index for the next time the
                    // dropdown opens.
                    focusedIndex.OnNext(null);
                    isDropDownOpen.OnNext(false);
                });

            // Left or Right on a focused project row that has tasks toggles that project's
            // expansion; rows of other types are ignored.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Left || op == DropDownKeyboardOperation.Right)
                .SelectLatestFrom(focusedIndex)
                .WhereHasValue()
                .WithLatestFrom(results, getItemOrDefault)
                .Select(item => item as SuggestionsModeProjectViewModel)
                .WhereNotNull()
                .Where(p => p.TasksCount > 0)
                .Select(p => p.Id)
                .Subscribe(toggleProjectExpansion);

            // The search pipeline is built on activation and torn down through the given
            // disposables.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposables)
        {
            // Searches run when the description changes while the dropdown is open, and again with
            // the current description each time the dropdown opens. Switch moves to the newest
            // search, so an older result cannot overwrite a newer one.
            var autocompleteResultsForWhenDropDownIsOpen = Description
                .WhereLatestFrom(IsDropDownOpen)
                .Merge(
                    IsDropDownOpen
                        .Where(CommonFunctions.IsTrue)
                        .SelectLatestFrom(Description)
                )
                .Switch(description => search(description).ToObservable());

            // Combining with expandedProjects regroups the latest results whenever a project is
            // toggled. Results of mode None carry a null list and are dropped here, so the
            // previous rows stay on screen.
            var searchResults = autocompleteResultsForWhenDropDownIsOpen
                .CombineLatest(expandedProjects, (results, expandedProjects) => (results, expandedProjects))
                .Select(x => processResults(x.results, x.expandedProjects))
                .Where(searchResults => searchResults.Item2 != null)
                .Share();

            searchResults
                .Select(results => results.Item2)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(results)
                .DisposeWith(disposables);

            // Starts in time entry mode so that the caption and the close check have a mode before
            // the first search finishes.
            DropDownMode = searchResults
                .Select(results => results.Item1)
                .ObserveOn(schedulerProvider.MainScheduler)
                .StartWith(DescriptionDropDownMode.TimeEntry);

            // Only project and tag modes offer a create button; every other mode gives a null
            // caption.
            CreateNewButtonCaption = DropDownMode
                .Select(mode =>
                {
                    switch (mode)
                    {
                        case DescriptionDropDownMode.Project:
                            return Resources.CreateNewProject;
                        case DescriptionDropDownMode.Tags:
                            return Resources.CreateNewTag;
                        default:
                            return null;
                    }
                });

            // An empty list closes the dropdown only in time entry mode; project and tag modes
            // stay open so the create button remains reachable.
            Results
                .WithLatestFrom(DropDownMode, shouldCloseDropDown)
                .Where(CommonFunctions.IsTrue)
                .Subscribe(_ => isDropDownOpen.OnNext(false))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Both indexes are clamped to the given rows first, so UpdateFocusedItem never receives an
        /// index outside the list.
        /// </summary>
        private void updateFocusedItemOrDefault(int? index, IImmutableList<IDescriptionDropDownItemViewModel> items)
        {
            var newIndex = getIndexOrDefault(index, items);
            var oldIndex = getIndexOrDefault(focusedIndex.Value, items);
            items.UpdateFocusedItem(oldIndex, newIndex);
            focusedIndex.OnNext(newIndex);
        }

        /// <summary>
        /// With 3 rows the range is 0 to 2, so index 3 gives null; with no rows the range is 0 to
        /// -1, so every index gives null.
        /// </summary>
        private static int? getIndexOrDefault(int? index, IImmutableList<IDescriptionDropDownItemViewModel> items)
            => index.IsInRange(0, items.Count - 1) ? index : null;

        private static IDescriptionDropDownItemViewModel getItemOrDefault(int index, ImmutableList<IDescriptionDropDownItemViewModel> items)
            => index.IsInRange(0, items.Count - 1) ? items[index] : null;

        /// <summary>
        /// Focus moves to the project row before the expansion set changes. Expanding or collapsing
        /// adds or removes rows only after that project, so its index stays valid when
        /// groupSearchResults reapplies focus to the rebuilt list. FindIndex gives -1 when no
        /// project row matches.
        /// </summary>
        private void toggleProjectExpansion(long projectId)
        {
            var projectIndex = results.Value.FindIndex(item => item is SuggestionsModeProjectViewModel p && p.Id == projectId);
            focusedIndex.OnNext(projectIndex);
            expandedProjects.OnNext(expandedProjects.Value.Toggle(projectId));
        }

        private bool shouldCloseDropDown(ImmutableList<IDescriptionDropDownItemViewModel> items, DescriptionDropDownMode mode)
            => mode == DescriptionDropDownMode.TimeEntry && items.IsEmpty;

        /// <summary>
        /// A search result of any other type throws, and the exception travels down the search
        /// pipeline as an error.
        /// </summary>
        private (DescriptionDropDownMode, ImmutableList<IDescriptionDropDownItemViewModel>) processResults(IDropDownResults results, HashSet<long> expandedProjects)
            => results switch
            {
                DescriptionDropDownResults descriptionResults => (DescriptionDropDownMode.TimeEntry, groupSearchResults(descriptionResults, expandedProjects)),
                TagsDropDownResults tagsResults => (DescriptionDropDownMode.Tags, groupTagsResults(tagsResults)),
                ProjectsDropDownResults projectsResults => (DescriptionDropDownMode.Project, groupProjectResults(projectsResults)),
                null => (DescriptionDropDownMode.None, null),
                _ => throw new InvalidOperationException("Invalid Description DropDown results type.")
            };

        /// <summary>
        /// Sections appear in a fixed order: time entries newest first, projects by name each
        /// followed by its tasks when expanded, then tasks by name. A header is added only for a
        /// non-empty section.
        /// </summary>
        private ImmutableList<IDescriptionDropDownItemViewModel> groupSearchResults(DescriptionDropDownResults results, HashSet<long> expandedProjects)
        {
            var immutableListBuilder = ImmutableList.CreateBuilder<IDescriptionDropDownItemViewModel>();

            if (results.TimeEntries.Count > 0)
            {
                immutableListBuilder.Add(new SuggestionsModeHeaderViewModel(Resources.DescriptionDropDownSuggestionTimeEntriesHeader));

                immutableListBuilder.AddRange(
                    results.TimeEntries.OrderByDescending(te => te.Start).Select(te => new SuggestionsModeTimeEntryViewModel(te, mouseItemSelected))
                );
            }

            if (results.Projects.Count > 0)
            {
                immutableListBuilder.Add(new SuggestionsModeHeaderViewModel(Resources.Projects));
                immutableListBuilder.AddRange(
                    results.Projects.OrderBy(p => p.Name)
                        .SelectMany(p =>
                            getProjectAndItsTasks(p, getTasksForProject(p, results.ProjectToTasksMap), expandedProjects)
                        )
                );
            }

            if (results.Tasks.Count > 0)
            {
                immutableListBuilder.Add(new SuggestionsModeHeaderViewModel(Resources.Tasks));
                immutableListBuilder.AddRange(results.Tasks.OrderBy(t => t.Name).Select(t => new SuggestionsModeTaskViewModel(t, mouseItemSelected)));
            }

            var list = immutableListBuilder.ToImmutable();
            // The rows are new objects, so the current focus has to be marked on the rebuilt list
            // again.
            if (focusedIndex.Value.IsInRange(0, list.Count - 1))
            {
                list[focusedIndex.Value.Value].IsFocused = true;
            }

            return list;
        }

        private ImmutableList<TaskDropDownDto> getTasksForProject(ProjectDropDownDto project,
            ImmutableDictionary<long, ImmutableList<TaskDropDownDto>> tasksForProjects)
            => tasksForProjects.TryGetValue(project.Id, out var tasks)
                ? tasks
                : ImmutableList<TaskDropDownDto>.Empty;

        /// <summary>
        /// The iterator runs lazily, but AddRange in groupSearchResults enumerates it at once, so
        /// IsExpanded is set before the list is returned.
        /// </summary>
        private IEnumerable<IDescriptionDropDownItemViewModel> getProjectAndItsTasks(ProjectDropDownDto project, ImmutableList<TaskDropDownDto> tasks, HashSet<long> expandedProjects)
        {
            var projectViewModel = new SuggestionsModeProjectViewModel(project, mouseItemSelected, toggleProjectExpansionCommand);
            yield return projectViewModel;

            if (!expandedProjects.Contains(project.Id))
                yield break;

            projectViewModel.IsExpanded = true;
            foreach (var task in tasks)
                yield return new SuggestionsModeTaskViewModel(task, mouseItemSelected);
        }

        /// <summary>
        /// Project mode always starts with the no-project row, so its list is never empty.
        /// </summary>
        private ImmutableList<IDescriptionDropDownItemViewModel> groupProjectResults(ProjectsDropDownResults results)
        {
            var immutableList = ImmutableList.CreateBuilder<IDescriptionDropDownItemViewModel>();

            immutableList.Add(new ProjectsModeNoProjectViewModel(mouseItemSelected));

            // Projects are grouped by client id and the groups ordered by client name. Projects
            // without a client form one group with a null name, which the default string ordering
            // puts before all named clients.
            var projectsGroupedByClient = results.Projects
                .GroupBy(p => p.Client?.Id)
                .OrderBy(g => g.First().Client?.Name)
                .ToList();

            foreach (var group in projectsGroupedByClient)
            {
                var client = group.First();
                var clientName = client.Client?.Name ?? Resources.NoClient;

                immutableList.Add(new ProjectsModeHeaderViewModel(clientName));

                foreach (var project in group.OrderBy(p => p.Name))
                {
                    var projectViewModel = new ProjectsModeProjectViewModel(project, mouseItemSelected);
                    immutableList.Add(projectViewModel);
                    // Here expansion only sets the flag; tasks are listed under every project that
                    // has them, whether or not it is expanded.
                    projectViewModel.IsExpanded = expandedProjects.Value.Contains(project.Id);

                    if (!results.Tasks.TryGetValue(project.Id, out var tasks)) continue;

                    foreach (var task in tasks.OrderBy(t => t.Name))
                        immutableList.Add(new ProjectsModeTaskViewModel(task, projectViewModel, mouseItemSelected));
                }
            }

            return immutableList.ToImmutable();
        }

        private ImmutableList<IDescriptionDropDownItemViewModel> groupTagsResults(TagsDropDownResults results)
            => results.Tags
                .Select(t => new TagsModeTagViewModel(t, mouseItemSelected))
                .OfType<IDescriptionDropDownItemViewModel>()
                .ToImmutableList();

        /// <summary>
        /// getDefaultWorkspaceId is passed as a delegate, so the workspace is fetched only if the
        /// parser calls it.
        /// </summary>
        private async Task<IDropDownResults> search(string description)
        {
            var request = await parser.Parse(description, getDefaultWorkspaceId);
            return await interactorFactory.AutoComplete.GetDropDownResults(request).Execute();
        }

        private async Task<long?> getDefaultWorkspaceId()
        {
            var defaultWorkspace = await interactorFactory.Workspaces.GetDefault().Execute();
            // Null when no default workspace is returned.
            return defaultWorkspace?.Id;
        }
    }
}
