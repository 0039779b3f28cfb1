/*
 * A multi-select project picker: it loads the drop-down results for the current workspace and
 * flattens them into a list of client headers, projects and tasks. It keeps the user's picks in
 * one shared set and exposes them as project updates. Each reload, expand toggle or selection
 * change rebuilds the displayed list with fresh IsSelected flags. Selection follows fixed rules:
 * picking the no-project item clears every other pick, picking a task also picks its project,
 * unpicking a project drops its tasks, and an empty set falls back to the no-project item.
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
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.AutoComplete;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Shared.Models.Extensions;
using ProjectUpdate = Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate.ProjectUpdate;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public class MultiProjectDropDownViewModel
        : ProjectDropDownViewModelBase, ILoadableViewModel<MultiProjectDropDownViewModelInput>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly MultiProjectDropDownViewModelInput input;

        /// <summary>
        /// Recomputed on every change of the selection set, so subscribers always see the whole
        /// current selection rather than deltas.
        /// </summary>
        public IObservable<ImmutableList<ProjectUpdate>> SelectedProjects { get; }

        public IObservable<bool> HasSelectedProjects => SelectedProjects.Select(items => !items.IsEmpty);

        public ReactiveCommand<Unit, Unit> CreateProject { get; }

        public BehaviorRelay<long?> WorkspaceId { get; } = new BehaviorRelay<long?>(null);

        /// <summary>
        /// The single source of truth for what is picked. Several handlers mutate the current set
        /// in place and then re-emit the same instance.
        /// </summary>
        private readonly BehaviorSubject<HashSet<ISelectableListItemViewModel>> selectedItems
            = new BehaviorSubject<HashSet<ISelectableListItemViewModel>>(new HashSet<ISelectableListItemViewModel>());

        public MultiProjectDropDownViewModel(
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            MultiProjectDropDownViewModelInput input)
            : base(interactorFactory, schedulerProvider, analyticsService)
        {
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.input = input;

            selectItem = new RelayCommand<IGroupViewModel>(selectGroupItem);
            SelectedProjects = selectedItems.Select(toProjectUpdates);

            // Projects passed in the input start expanded, so their tasks are listed and can be
            // matched when the initial selection is restored.
            expandedProjectIds.OnNext(new HashSet<long>(input.ProjectIds));

            CreateProject = ReactiveCommand.CreateFromTask(createProject);

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // A fetch runs on each workspace change and again whenever the drop-down opens. Switch
            // drops any older fetch still running, and Share lets both subscribers below use one
            // request.
            var results = this
                .WhenAnyValue(vm => vm.WorkspaceId)
                .ReemitWhen(IsDropDownOpened)
                .Select(w => getResults(w.Value).ToObservable())
                .Switch()
                .WhereNotNull()
                .Share();

            // Any change to the results, the expanded projects, the selection or the workspace
            // rebuilds the whole list.
            results
                .CombineLatest(
                    expandedProjectIds,
                    this.selectedItems,
                    WorkspaceId,
                    (results, expandedProjects, selectedItems, workspaceId) =>
                        groupResults(results, expandedProjects, selectedItems, workspaceId.Value, selectItem, expandProject)
                )
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(this.results)
                .DisposeWith(disposable);

            // The input selection can only be matched against real items, so it is restored once,
            // after the first results have been published to the list.
            results
                .Take(1)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(_ => initializeSelectedItems())
                .DisposeWith(disposable);

            // Needs WorkspaceId to hold a value at activation, because the fallback item is built
            // from it.
            ensureAnyProjectItemSelectedIfNeeded();
        }

        /// <summary>
        /// Reads the already grouped list. Task ids only match tasks of expanded projects, which is
        /// why the constructor expands the input projects. If nothing matches, the fallback
        /// selection is kept.
        /// </summary>
        private void initializeSelectedItems()
        {
            var projects = results.Value
                .OfType<ProjectItemViewModel>()
                .Where(p => input.ProjectIds.Contains(p.Id))
                .Cast<ISelectableListItemViewModel>()
                .ToHashSet();

            var tasks = results.Value
                .OfType<TaskItemViewModel>()
                .Where(t => input.TaskIds.Contains(t.Id))
                .Cast<ISelectableListItemViewModel>()
                .ToHashSet();

            var selections = new HashSet<ISelectableListItemViewModel>(projects.Union(tasks));

            if (selections.None())
                return;

            selectedItems.OnNext(selections);
        }

        private async Task<ProjectsDropDownResults> getResults(long? workspaceId)
        {
            var searchRequest = new ProjectsDropDownRequest("", workspaceId);

            // A result of any other type becomes null through the as cast and is filtered out by
            // WhereNotNull in the pipeline.
            return await interactorFactory.AutoComplete
                .GetDropDownResults(searchRequest)
                .Execute()
                .Select(r => r as ProjectsDropDownResults);
        }

        private static ImmutableList<IGroupViewModel> groupResults(
            ProjectsDropDownResults results,
            HashSet<long> expandedProjects,
            HashSet<ISelectableListItemViewModel> selectedItems,
            long workspaceId,
            RelayCommand<IGroupViewModel> selectItem,
            RelayCommand<long> expandProject)
        {
            // The no-project entry is always first, ahead of every client group.
            var items = new List<IGroupViewModel>
            {
                new NoProjectItemViewModel(workspaceId, selectItem)
            };

            // Projects are grouped by client and the groups are ordered by client name, so
            // projects without a client come first. Projects are sorted by name. Tasks, sorted by
            // name, appear only when the project has tasks and its id is in the expanded set.
            items.AddRange(
                results.Projects
                    .GroupBy(p => p.Client?.Id)
                    .OrderBy(group => group.First().Client?.Name)
                    .SelectMany(group => group.FlattenGroup(
                        modelGroup => new ClientItemViewModel(modelGroup.First().Client?.Name) as IGroupViewModel,
                        a => true,
                        projects => projects
                            .OrderBy(project => project.Name)
                            .SelectMany(project => project.FlattenGroup(
                                a => new ProjectItemViewModel(a, selectItem, expandProject),
                                () => results.Tasks.ContainsKey(project.Id) && expandedProjects.Contains(project.Id),
                                projectViewModel => results.Tasks[projectViewModel.Id]
                                    .OrderBy(t => t.Name)
                                    .Select(t => new TaskItemViewModel(t, projectViewModel, selectItem))
                            ))))
            );

            // View models are rebuilt on every emission, so selection is matched through the set's
            // Equals and GetHashCode, not by reference.
            return items.Select(item =>
                {
                    if (item is ISelectableListItemViewModel selectable)
                        selectable.IsSelected = selectedItems.Contains(selectable);

                    return item;
                })
                .ToImmutableList();
        }

        private void selectGroupItem(IGroupViewModel item)
        {
            // Client headers are not selectable, so clicking them does nothing.
            if (!(item is ISelectableListItemViewModel selectableItem)) return;

            if (selectableItem is NoProjectItemViewModel noProjectItem)
            {
                handleAnyProjectItemSelection(noProjectItem);
            }
            else handleRegularItemSelection(selectableItem);
        }

        /// <summary>
        /// Replaces the whole set, so choosing no project clears every project and task pick.
        /// </summary>
        private void handleAnyProjectItemSelection(NoProjectItemViewModel item)
            => selectedItems.OnNext(new HashSet<ISelectableListItemViewModel>() { item });

        private void handleRegularItemSelection(ISelectableListItemViewModel item)
        {
            // This set is emitted first because toggleItem reads selectedItems.Value, and the
            // toggle must act on a set that no longer holds the no-project item.
            var withoutAnyProjectItem = selectedItems.Value.Where(i => i is not NoProjectItemViewModel).ToHashSet();
            selectedItems.OnNext(withoutAnyProjectItem);
            selectedItems.OnNext(toggleItem(item));

            // Example: with nothing picked, picking task T of project P gives {T} after the toggle
            // and then {T, P}.
            if (item is TaskItemViewModel taskItem) handleTaskItemSelection(taskItem);
            if (item is ProjectItemViewModel projectItem) handleProjectItemSelection(projectItem);

            ensureAnyProjectItemSelectedIfNeeded();
        }

        private void handleTaskItemSelection(TaskItemViewModel item)
        {
            // Keeps a task's parent project picked alongside it.
            if (selectedItems.Value.Contains(item.Project)) return;
            selectedItems.Value.Add(item.Project);
            this.selectedItems.OnNext(selectedItems.Value);
        }

        private void handleProjectItemSelection(ProjectItemViewModel item)
        {
            // Only acts when the toggle has just removed the project. For example, starting from
            // {T, P}, unpicking P leaves {T}, T is then removed, and the empty set falls back to
            // the no-project item.
            if (selectedItems.Value.Contains(item)) return;

            selectedItems.Value.RemoveWhere(selectedItem => selectedItem is TaskItemViewModel taskItem
                && taskItem.Project.Equals(item));

            this.selectedItems.OnNext(selectedItems.Value);
        }

        private void ensureAnyProjectItemSelectedIfNeeded()
        {
            if (selectedItems.Value.Any()) return;

            // Uses the current WorkspaceId, which must not be null here.
            var anyProjectItem = new NoProjectItemViewModel(WorkspaceId.Value.Value, selectItem);
            selectedItems.OnNext(new HashSet<ISelectableListItemViewModel>() { anyProjectItem });
        }

        /// <summary>
        /// Returns the result of Toggle on the live set; the caller decides when to emit it.
        /// </summary>
        private protected HashSet<ISelectableListItemViewModel> toggleItem(ISelectableListItemViewModel item)
            => selectedItems.Value.Toggle(item);

        /// <summary>
        /// Items that are not group view models map to null and are dropped together with updates
        /// whose Id is null.
        /// </summary>
        private ImmutableList<ProjectUpdate> toProjectUpdates(IEnumerable<ISelectableListItemViewModel> items)
            => items
                .Select(toProjectUpdate)
                .Where(item => item?.Id != null)
                .ToImmutableList();

        private ProjectUpdate toProjectUpdate(ISelectableListItemViewModel item)
            => item switch
            {
                IGroupViewModel groupItem => TimerViewTimeEntryUpdateConverter.ToProjectUpdate(groupItem),
                _ => null
            };

        private async Task createProject()
        {
            // The drop-down is closed before the creation dialog is shown.
            IsDropDownOpen.Accept(false);

            long workspaceId = WorkspaceId.Value.Value;
            var workspace = await interactorFactory.Workspaces.GetById(workspaceId).Execute();
            // The dialog starts with an empty name and offers only the current workspace.
            var createProjectInput = CreateProjectViewModel.Input.Create(
                workspaceId: workspaceId,
                name: "",
                availableWorkspaces: ImmutableList.Create(workspace),
                input.EntityCreationOrigin);

            var timeEntryUpdateProjectCreation = await CreateProjectDialog.Handle(createProjectInput);

            // A null result means the dialog ended without creating anything, so the selection is
            // left as it is.
            if (timeEntryUpdateProjectCreation == null)
                return;

            // If the result has no project, there is nothing to select.
            var projectId = timeEntryUpdateProjectCreation.ProjectAndTask
                .Select(p => p.Id)
                .ValueOr(default(long?));

            if (projectId.HasValue)
            {
                // The new project is loaded and wrapped in a drop-down item, then routed through
                // the normal click path, so the same toggle, fallback and task rules apply to it.
                var newProject = await interactorFactory.Projects.GetById(projectId.Value).Execute();
                if (newProject is not null)
                {
                    // create a project dropdown model
                    var projectItem = new ProjectItemViewModel(newProject.ToProjectDropDownDto(), selectItem, expandProject, null, null, null);
                    // update the selected items
                    handleRegularItemSelection(projectItem);
                }
            }
        }
    }
}
