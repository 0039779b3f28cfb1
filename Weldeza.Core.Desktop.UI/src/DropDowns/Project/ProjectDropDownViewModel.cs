/*
 * Drives a searchable drop-down for picking a project or task. Autocomplete results are turned, on
 * a background scheduler, into one flat list of headers, pinned projects, client-grouped projects,
 * expandable tasks and optional no-project or empty-list items. Picking an item, or finishing the
 * create-project dialog, pushes a TimeEntryUpdate into the selectedProject relay; that closes the
 * drop-down and feeds the ids used to pick the focused row, which also follows the running time
 * entry while the drop-down is closed. workspacesSubject keeps the latest workspace list, which
 * create, edit and select-by-id each read once before acting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.AutoComplete;
using Weldeza.Shared.Models.DropDowns;

using static Weldeza.Shared.Extensions.CommonFunctions;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using System.Runtime.CompilerServices;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public partial class ProjectDropDownViewModel : ProjectDropDownViewModelBase, ILoadableViewModel<ProjectDropDownViewModel.Input>
    {
        /// <summary>
        /// EntityCreationOrigin is forwarded to analytics and to the create and edit dialog inputs;
        /// ShowNoProjectItemIn defaults to offering the no-project item everywhere.
        /// </summary>
        public record Input(
            EntityCreationOrigin EntityCreationOrigin,
            ShowNoProjectItemIn ShowNoProjectItemIn = ShowNoProjectItemIn.AllWorkspaces);

        /// <summary>
        /// Workspaces in which the no-project item is offered.
        /// </summary>
        public enum ShowNoProjectItemIn
        {
            /// <summary>
            /// Read by shouldAllowNoProjectItem: AllWorkspaces always allows the item, NoWorkspace
            /// never does, and the last two compare the selected workspace id with the default
            /// workspace id.
            /// </summary>
            AllWorkspaces,
            NoWorkspace,
            DefaultWorkspace,
            NonDefaultWorkspace
        }

        private readonly ISchedulerProvider schedulerProvider;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// These three commands are handed to every ProjectItemViewModel built in processResults,
        /// so each project row can pin, edit or archive itself.
        /// </summary>
        private readonly RelayCommand<IGroupViewModel> togglePinCommand;
        private readonly RelayCommand<IGroupViewModel> editProjectCommand;
        private readonly RelayCommand<IGroupViewModel> archiveProjectCommand;

        /// <summary>
        /// Assigned in setupFocusedItem and then combined in the close handler, so setupFocusedItem
        /// has to run before that handler is built.
        /// </summary>
        private IObservable<ProjectAndTaskIds> selectedProjectAndTaskId;

        /// <summary>
        /// Replays only the latest list. Take(1) readers receive it at once when one exists, or
        /// otherwise wait until the first list arrives.
        /// </summary>
        private readonly ReplaySubject<ImmutableList<Workspace>> workspacesSubject = new ReplaySubject<ImmutableList<Workspace>>(1);

        private readonly EntityCreationOrigin entityCreationOrigin;
        private readonly ShowNoProjectItemIn showNoProjectItemIn;

        /// <summary>
        /// A non-empty value switches the list into search mode: workspace headers appear, the
        /// no-project item and the workspace picker are hidden, and the text pre-fills a new
        /// project's name.
        /// </summary>
        [Reactive] public string SearchedName { get; set; }
        /// <summary>
        /// Read when results are processed, not captured earlier; when it is null, processResults
        /// falls back to the default workspace id.
        /// </summary>
        [Reactive] public Workspace SelectedWorkspace { get; set; }

        /// <summary>
        /// Archiving goes ahead only when this confirmation returns true.
        /// </summary>
        public ArchiveProjectDialogInteraction ArchiveProjectDialog { get; }
            = new ArchiveProjectDialogInteraction();

        public IObservable<bool> IsWorkspaceSelectable { get; }

        [ObservableAsProperty]
        public bool HasMultipleWorkspaces { get; }

        /// <summary>
        /// Emits for a clicked item and for a project returned by the create dialog; each emission
        /// closes the drop-down.
        /// </summary>
        public IObservable<TimeEntryUpdate> SelectedProject { get; }

        public IObservable<Unit> ResetScrollToTop { get; }

        public IObservable<ImmutableList<Workspace>> Workspaces { get; }
        /// <summary>
        /// Also handed to the empty-list item. The keyboard paths call createProject directly
        /// instead of going through this command.
        /// </summary>
        public ReactiveCommand<EntityCreationAction, Unit> CreateProjectClick { get; }
        public ReactiveCommand<Unit, string> OpenProjects { get; }

        public IObservable<bool> IsLoading { get; }
        public IObservable<bool> IsInitialSyncRunning { get; }

        /// <summary>
        /// Starts as true, so IsLoading reports loading to its first subscriber.
        /// </summary>
        private readonly BehaviorSubject<bool> isLoading = new BehaviorSubject<bool>(true);

        private readonly Relay<TimeEntryUpdate> selectedProject = new Relay<TimeEntryUpdate>();
        /// <summary>
        /// Fired after a pin toggle. The pinned section depends on each project's IsPinned flag, so
        /// the list has to be rebuilt before the change shows.
        /// </summary>
        private readonly Relay refreshSearchResults = new Relay();

        public ProjectDropDownViewModel(
            ISchedulerProvider schedulerProvider,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            Input input)
                : base(interactorFactory, schedulerProvider, analyticsService)
        {
            this.schedulerProvider = schedulerProvider;
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.entityCreationOrigin = input.EntityCreationOrigin;
            this.showNoProjectItemIn = input.ShowNoProjectItemIn;

            // Converts the chosen row into a TimeEntryUpdate and routes it through the
            // selectedProject relay, the same path a created project takes.
            selectItem = new RelayCommand<IGroupViewModel>(p => selectedProject.Accept(TimerViewTimeEntryUpdateConverter.ToTimerViewTimeEntryUpdate(p)));

            togglePinCommand = new RelayCommand<IGroupViewModel>(togglePin);
            editProjectCommand = new RelayCommand<IGroupViewModel>(editProject);
            archiveProjectCommand = new RelayCommand<IGroupViewModel>(archiveProject);

            IsLoading = isLoading.AsObservable().ObserveOn(schedulerProvider.MainScheduler);

            IsInitialSyncRunning = interactorFactory.Sync.ObserveIfInitialSyncIsRunning()
                .Execute()
                .ObserveOn(schedulerProvider.MainScheduler);

            SelectedProject = selectedProject.AsObservable();

            CreateProjectClick = ReactiveCommand.CreateFromTask<EntityCreationAction>(createProject);

            Workspaces = workspacesSubject
                .ObserveOn(schedulerProvider.MainScheduler);

            Workspaces
                .Select(workspaces => workspaces.Count > 1)
                .ToPropertyEx(this, x => x.HasMultipleWorkspaces);

            // The workspace picker is offered only with more than one workspace and no search
            // text. For example, three workspaces and SearchedName "ab" give false, because search
            // results already span workspaces under headers.
            IsWorkspaceSelectable = this.WhenAnyValue(x => x.SearchedName)
                .CombineLatest(Workspaces, (searched, wss) => wss.Count > 1 && !isInUserSearchMode(searched))
                .ObserveOn(schedulerProvider.MainScheduler);

            // Clearing the text on each opening means the list always opens unfiltered and out of
            // search mode.
            IsDropDownOpen
                .Where(IsTrue)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(_ => SearchedName = "");

            // Must come before the close handler below, which uses the selectedProjectAndTaskId
            // this call assigns.
            setupFocusedItem();

            // Plain Select creates a project only when the current results hold neither a project
            // row nor the no-project row, for example when only the empty-list item is shown.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Select)
                .WhereLatestFrom(results, doesNotContainProjectItemOrNoProjectsItem)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(op => createProject(EntityCreationAction.Keyboard));

            // Control+Select creates a project whatever the results contain.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.ControlSelect)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(op => createProject(EntityCreationAction.Keyboard));

            SelectedProject
                .SelectValue(false)
                .SubscribeWithRelay(IsDropDownOpen);

            // Each closing of the drop-down, including the one a selection causes, asks the view
            // to scroll back to the top.
            var resetScrollToTop = IsDropDownOpen.Where(IsFalse).SelectUnit();
            ResetScrollToTop = resetScrollToTop;

            // On close, recomputes expanded projects and the focused index from the current
            // results and the latest selected ids. CombineLatest waits until both sources have
            // emitted, then re-runs whenever either one emits again.
            resetScrollToTop
                .ObserveOn(schedulerProvider.MainScheduler)
                .CombineLatest(selectedProjectAndTaskId, (_, item) => getFocusedAndExpandedItem(results.Value, item))
                .Subscribe(tuple =>
                {
                    expandedProjectIds.OnNext(tuple.expandedProjectIds);
                    focusedIndex.OnNext(tuple.focusedIndex);
                });

            OpenProjects = ReactiveCommand.CreateFromTask(openProjects);

            this.WhenActivated(onActivated);
        }

        /// <summary>
        /// True only when the list has no ProjectItemViewModel and no NoProjectItemViewModel. A
        /// list holding just the empty-list item gives true.
        /// </summary>
        private bool doesNotContainProjectItemOrNoProjectsItem(ImmutableList<IGroupViewModel> list)
            => list.OfType<ProjectItemViewModel>().None() && list.OfType<NoProjectItemViewModel>().None();

        /// <summary>
        /// Falls back step by step: the selected workspace if it is still in the list, then the
        /// default, then the first, or null for an empty list. With workspaces [5, 7], selected 9
        /// and default 7, it returns 7. Expects a non-null selectedWorkspace.
        /// </summary>
        private long? getSelectedWorkspaceId(IImmutableList<Workspace> workspaces, Workspace selectedWorkspace, long defaultWorkspaceId)
        {
            if (workspaces.Any(ws => ws.Id == selectedWorkspace.Id))
                return selectedWorkspace.Id;
            if (workspaces.Any(ws => ws.Id == defaultWorkspaceId))
                return defaultWorkspaceId;

            return workspaces.FirstOrDefault()?.Id;
        }

        private async Task createProject(EntityCreationAction entityCreationAction)
        {
            var workspaces = await workspacesSubject.Take(1);

            // Without a workspace no dialog opens; only a failure event is tracked, with a count
            // of 0 when no list was read.
            if (SelectedWorkspace == null)
            {
                analyticsService.Track(new CreateProjectFailedEvent(workspaces?.Count ?? 0, entityCreationOrigin, entityCreationAction));
                return;
            }

            // Closing here also fires ResetScrollToTop and the focus recomputation before the
            // dialog appears.
            IsDropDownOpen.Accept(false);

            var createProjectInput = CreateProjectViewModel.Input
                .Create(SelectedWorkspace.Id, SearchedName, workspaces, entityCreationOrigin, entityCreationAction);

            // This local shadows the relay field, so the line below needs this. to reach the
            // relay. A null result means the dialog produced no project, and nothing is selected.
            var selectedProject = await CreateProjectDialog.Handle(createProjectInput);

            if (selectedProject == null)
                return;

            this.selectedProject.Accept(selectedProject);
        }
        
        /// <summary>
        /// Only project rows can be edited; tasks and headers are ignored. The dialog result is
        /// discarded, so editing never changes the selection.
        /// </summary>
        private async Task editProject(IGroupViewModel item)
        {
            var projectItem = item as ProjectItemViewModel;
            if (projectItem == null) return;

            var workspaces = await workspacesSubject.Take(1);

            IsDropDownOpen.Accept(false);

            var editProjectInput = CreateProjectViewModel.Input
                .Edit(projectItem.WorkspaceId, projectItem.Id, workspaces, entityCreationOrigin);

           _ = await CreateProjectDialog.Handle(editProjectInput);
        }

        private async Task archiveProject(IGroupViewModel item)
        {
            var projectItem = item as ProjectItemViewModel;
            if (projectItem == null) return;

            IsDropDownOpen.Accept(false);

            // The pattern `is true` skips archiving on a false or null result. The drop-down is
            // already closed either way.
            var result = await ArchiveProjectDialog.Handle();
            if (result is true)
            {
                await interactorFactory.Projects.Archive(projectItem.Id).Execute();
            }
        }

        private async Task togglePin(IGroupViewModel item)
        {
            var projectItem = item as ProjectItemViewModel;
            if (projectItem == null) return;

            // Awaited before signalling, so the rebuilt list sees the new pin state.
            await interactorFactory.Projects.TogglePin(projectItem.Id).Execute();

            refreshSearchResults.Accept();
        }

        /// <summary>
        /// Waits for a workspace list if none has arrived yet. An id that is not in the list
        /// changes nothing, because WhereNotNull drops the missing match.
        /// </summary>
        public void SelectWorkspaceById(long id)
            => workspacesSubject
                .Take(1)
                .Select(workspaces => workspaces.FirstOrDefault(ws => ws.Id == id))
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(workspace => SelectedWorkspace = workspace);

        private async Task<ProjectsDropDownResults> search(string searchTerm, long? workspaceId)
        {
            var searchRequest = new ProjectsDropDownRequest(searchTerm, workspaceId);
            // The `as` cast yields null when the interactor returns some other result type.
            return await interactorFactory.AutoComplete
                .GetDropDownResults(searchRequest)
                .Execute()
                .Select(res => res as ProjectsDropDownResults);
        }

        private ImmutableList<IGroupViewModel> processResults(
            ProjectsDropDownResults results,
            string searchedTerm,
            int workspaceCount,
            long defaultWorkspaceId,
            long? selectedWorkspaceId,
            HashSet<long> expandedProjects,
            RelayCommand<IGroupViewModel> selectItem,
            RelayCommand<long> expandProject,
            RelayCommand<IGroupViewModel> togglePin,
            RelayCommand<IGroupViewModel> editProject,
            RelayCommand<IGroupViewModel> archiveProject,
            ReactiveCommand<EntityCreationAction, Unit> createProject)
        {
            // A null selection, which is what getProcessedResults passes when SelectedWorkspace is
            // null, is treated as the default workspace from here on.
            selectedWorkspaceId ??= defaultWorkspaceId;

            // With no projects, the list is at most the no-project item, when not searching and
            // allowed, followed by the empty-list item.
            if (results.Projects.None())
            {
                var list = new List<IGroupViewModel>();
                if (!isInUserSearchMode(searchedTerm) && shouldAllowNoProjectItem(defaultWorkspaceId, selectedWorkspaceId.Value))
                    list.Add(new NoProjectItemViewModel(selectedWorkspaceId.Value, selectItem));

                list.Add(new EmptyProjectsListItemViewModel(results.HasAnyProjects, searchedTerm, createProject));

                return list.ToImmutableList();
            }

            // Pinned projects keep their order from the results. Each one is followed by its
            // tasks, sorted by name, only when results.Tasks has an entry for it and its id is in
            // expandedProjects; that check also guards the dictionary lookup.
            var pinnedProjectViewModels = results.Projects
                .Where(p => p.IsPinned)
                .SelectMany(p =>
                    p.FlattenGroup(
                        project => new ProjectItemViewModel(project,
                            selectItem,
                            expandProject,
                            togglePin,
                            editProject,
                            archiveProject),
                        () => results.Tasks.ContainsKey(p.Id) && expandedProjects.Contains(p.Id),
                        projectViewModel =>
                            results.Tasks[projectViewModel.Id]
                                .OrderBy(t => t.Name)
                                .Select(t => new TaskItemViewModel(t, projectViewModel, selectItem))));

            // Groups by client id and orders the groups by client name; projects without a client
            // form one group with a null name, which the default string ordering puts first.
            // Projects within a client are sorted by name.
            IEnumerable<IGroupViewModel> groupByClient(IEnumerable<ProjectDropDownDto> projects)
                => projects
                    .GroupBy(p => p.Client?.Id)
                    .OrderBy(group => group.First().Client?.Name)
                    .SelectMany(g => g.FlattenGroup(
                        modelGroup => new ClientItemViewModel(modelGroup.First().Client?.Name),
                        _ => true,
                        clientProjects =>
                            clientProjects
                                .OrderBy(project => project.Name)
                                .SelectMany(p => p.FlattenGroup(
                                    project => new ProjectItemViewModel(project,
                                        selectItem,
                                        expandProject,
                                        togglePin,
                                        editProject,
                                        archiveProject),
                                    () => results.Tasks.ContainsKey(p.Id) && expandedProjects.Contains(p.Id),
                                    projectViewModel => results.Tasks[projectViewModel.Id]
                                        .OrderBy(t => t.Name)
                                        .Select(t => new TaskItemViewModel(t, projectViewModel, selectItem))))));

            var notPinnedProjects = results.Projects.Where(p => p.IsPinned is false);
            IEnumerable<IGroupViewModel> workspacedFilteredViewModels;

            // Workspace headers are added only when searching across more than one workspace.
            // Otherwise every non-pinned project is grouped by client alone.
            if (!isInUserSearchMode(searchedTerm) || workspaceCount <= 1)
            {
                workspacedFilteredViewModels = groupByClient(notPinnedProjects);
            }
            else
            {
                workspacedFilteredViewModels = notPinnedProjects
                    .GroupBy(p => p.Workspace?.Id)
                    .OrderByDescending(item => item.Key == defaultWorkspaceId)
                    .SelectMany(g => g.FlattenGroup(
                        modelGroup => new WorkspaceHeaderItemViewModel(modelGroup.First().Workspace),
                        _ => true,
                        groupViewModelProjects => groupByClient(groupViewModelProjects)));
            }

            if (!isInUserSearchMode(searchedTerm) && shouldAllowNoProjectItem(defaultWorkspaceId, selectedWorkspaceId.Value))
                workspacedFilteredViewModels = workspacedFilteredViewModels.Prepend(new NoProjectItemViewModel(selectedWorkspaceId.Value, selectItem));

            // Final order: pinned header, pinned projects, then the no-project item, then the
            // grouped projects.
            if (pinnedProjectViewModels.Any())
            {
                workspacedFilteredViewModels = pinnedProjectViewModels
                    .Concat(workspacedFilteredViewModels)
                    .Prepend(new PinnedProjectsHeaderViewModel());
            }

            return workspacedFilteredViewModels.ToImmutableList();
        }

        private IObservable<ImmutableList<IGroupViewModel>> getProcessedResults(
            ProjectsDropDownResults items,
            ImmutableList<Workspace> workspaces,
            long defaultWorkspaceId,
            HashSet<long> expandedProjectIds)
        {
            // Runs on the background scheduler and reads SearchedName and SelectedWorkspace when
            // it executes, not when it is called.
            return Observable
                .Start(() => processResults(items, SearchedName, workspaces.Count, defaultWorkspaceId, SelectedWorkspace?.Id, expandedProjectIds, selectItem, expandProject, togglePinCommand, editProjectCommand, archiveProjectCommand, CreateProjectClick), schedulerProvider.BackgroundScheduler);
        }

        private bool shouldAllowNoProjectItem(long defaultWorkspaceId, long selectedWorkspaceId)
        => showNoProjectItemIn switch
           {
               ShowNoProjectItemIn.AllWorkspaces => true,
               ShowNoProjectItemIn.NoWorkspace => false,
               ShowNoProjectItemIn.DefaultWorkspace => selectedWorkspaceId == defaultWorkspaceId,
               ShowNoProjectItemIn.NonDefaultWorkspace => selectedWorkspaceId != defaultWorkspaceId,
               _ => true,
           };

        /// <summary>
        /// Whitespace-only text still counts as a search.
        /// </summary>
        private static bool isInUserSearchMode(string searchedTerm)
            => !string.IsNullOrEmpty(searchedTerm);

        /// <summary>
        /// Without a search term, the given set is returned unchanged. With one, the given set is
        /// ignored and the result holds the projects whose task names contain the term, ignoring
        /// case through ToLower. For "des", a project with the task "Design review" is included and
        /// every other project collapses.
        /// </summary>
        private static HashSet<long> getProjectsOfTasksContainingSearchTerm(ProjectsDropDownResults results, string searchTerm, HashSet<long> expandedProjectIds)
        {
            if (!isInUserSearchMode(searchTerm))
                return expandedProjectIds;
            
            var searchTermLowerCase = searchTerm.ToLower();
            return results.Tasks
                .Where(pair => pair.Value.Any(t => t.Name.ToLower().Contains(searchTermLowerCase)))
                .Select(pair => pair.Key)
                .ToHashSet();
        }

        private void setupFocusedItem()
        {
            var projectTimeEntryUpdate = selectedProject
                .Select(update =>
                {
                    // When the update carries no project, both ids are null.
                    var projectId = update.ProjectAndTask.Select(p => p.Id).ValueOr(null as long?);
                    return new ProjectAndTaskIds(projectId, update.ProjectAndTask.Select(p => p.Task?.Id).ValueOr(null as long?));
                });

            // Running-time-entry changes only move the focus while the drop-down is closed, so an
            // open list is never refocused under the user. A null entry gives two null ids.
            var timeEntriesProject = interactorFactory.TimeEntries
                .ObserveRunningTimeEntry(false)
                .Execute()
                .WhereLatestFrom(IsDropDownOpen, IsFalse)
                .Select(te => new ProjectAndTaskIds(te?.ProjectId, te?.TaskId));

            selectedProjectAndTaskId = projectTimeEntryUpdate.Merge(timeEntriesProject);

            // Every new results list and every new selection recomputes the focused row.
            results
                .ObserveOn(schedulerProvider.MainScheduler)
                .CombineLatest(selectedProjectAndTaskId, (items, selectedProjectId) =>
                {
                    var index = getFocusedAndExpandedItem(items, selectedProjectId).focusedIndex;
                    return (index, items);
                })
                .Subscribe(focusItemOrDefault);
        }

        private void focusItemOrDefault(int? index, IImmutableList<IGroupViewModel> items)
        {
            // A null index falls back to whatever FocusNextItemIfPossible gives when moving Down
            // from no current position.
            focusedIndex.OnNext(index ?? items.FocusNextItemIfPossible(currentIndex: null, DropDownKeyboardOperation.Down));
        }

        /// <summary>
        /// A task id, when present, decides the match on its own; otherwise the project row is
        /// matched. For ids (3, null), it returns the index of project 3. FindIndex returns -1 when
        /// nothing matches, and null is returned only when there is no project id.
        /// </summary>
        private static int? findProjectByTimeEntryUpdate(ImmutableList<IGroupViewModel> results, ProjectAndTaskIds projectAndTaskIds)
        {
            if (projectAndTaskIds.ProjectId.HasValue is false)
                return null;

            return projectAndTaskIds.TaskId.HasValue
                ? results.FindIndex(item => item is TaskItemViewModel && ((TaskItemViewModel)item).Id == projectAndTaskIds.TaskId)
                : results.FindIndex(item => item is ProjectItemViewModel && ((ProjectItemViewModel)item).Id == projectAndTaskIds.ProjectId);
        }

        private async Task<string> openProjects()
            => await interactorFactory.Misc.GetAuthenticatedProjectsLink(ExternalLinkElement.ProjectsDropdownManageProjects).Execute();

        /// <summary>
        /// A null ProjectId stands for no project, which findProjectByTimeEntryUpdate treats as
        /// nothing to focus.
        /// </summary>
        private record ProjectAndTaskIds(long? ProjectId, long? TaskId)
        {
        }
    }
}
