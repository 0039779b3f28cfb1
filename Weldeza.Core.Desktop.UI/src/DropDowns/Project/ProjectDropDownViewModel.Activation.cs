using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Core.Extensions;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public partial class ProjectDropDownViewModel
    {
        /// <summary>
        /// The rows to expand and the row to focus for a selected project or task: a selected
        /// task's project is expanded so the task row can be shown.
        /// </summary>
        private (HashSet<long> expandedProjectIds, int? focusedIndex) getFocusedAndExpandedItem(
            ImmutableList<IGroupViewModel> items,
            ProjectAndTaskIds selected)
        {
            var expanded = new HashSet<long>(expandedProjectIds.Value);
            if (selected.TaskId.HasValue && selected.ProjectId.HasValue)
                expanded.Add(selected.ProjectId.Value);

            var index = findProjectByTimeEntryUpdate(items, selected);
            return (expanded, index >= 0 ? index : null);
        }

        /// <summary>
        /// While the drop-down is shown, the results follow the search, the workspace and the
        /// expanded projects.
        /// </summary>
        private void onActivated(CompositeDisposable disposable)
        {
            var workspaces = interactorFactory.Workspaces.ObserveChanges().Execute();
            var defaultWorkspaceId = interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute();

            workspaces
                .Subscribe(workspacesSubject.OnNext)
                .DisposeWith(disposable);

            // A workspace that went away gives way to the default one, or the first one.
            workspaces
                .CombineLatest(defaultWorkspaceId, (list, defaultId) =>
                {
                    var id = SelectedWorkspace == null
                        ? list.FirstOrDefault(ws => ws.Id == defaultId)?.Id ?? list.FirstOrDefault()?.Id
                        : getSelectedWorkspaceId(list, SelectedWorkspace, defaultId);
                    return list.FirstOrDefault(ws => ws.Id == id);
                })
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(workspace => SelectedWorkspace = workspace)
                .DisposeWith(disposable);

            // A search spans all workspaces; otherwise only the selected workspace is listed.
            var searchResults = this.WhenAnyValue(vm => vm.SearchedName, vm => vm.SelectedWorkspace,
                    (searchedName, workspace) => (searchedName, workspaceId: workspace?.Id))
                .ReemitWhen(refreshSearchResults.Merge(IsDropDownOpened))
                .Do(_ => isLoading.OnNext(true))
                .Select(request => search(request.searchedName ?? "",
                    isInUserSearchMode(request.searchedName) ? null : request.workspaceId).ToObservable())
                .Switch()
                .WhereNotNull();

            searchResults
                .CombineLatest(workspacesSubject, defaultWorkspaceId, expandedProjectIds,
                    (items, list, defaultId, expanded) => getProcessedResults(items, list, defaultId,
                        getProjectsOfTasksContainingSearchTerm(items, SearchedName, expanded)))
                .Switch()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(items =>
                {
                    isLoading.OnNext(false);
                    results.OnNext(items);
                })
                .DisposeWith(disposable);
        }
    }
}
