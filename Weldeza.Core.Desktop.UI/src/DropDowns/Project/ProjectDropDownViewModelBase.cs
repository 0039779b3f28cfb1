/*
 * Holds the shared state behind a project drop-down: the current list of rows, the set of expanded
 * project ids and the focused row index, all as behavior subjects whose latest value the handlers
 * read synchronously. Keyboard operations pushed into KeyPressed are routed by kind. Up and Down
 * move the focus, Select runs the selection command on the focused row, Left and Right collapse or
 * expand the focused project, and Close shuts the drop-down. Derived classes fill results and
 * assign selectItem; the rows they build can share expandProject to toggle expansion.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.DropDowns.Clients;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Analytics;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public abstract class ProjectDropDownViewModelBase : ReactiveObject, IActivatableViewModel
    {
        private protected readonly BehaviorSubject<ImmutableList<IGroupViewModel>> results;
        private protected readonly BehaviorSubject<HashSet<long>> expandedProjectIds;
        /// <summary>
        /// Each execution replaces the expanded set with the toggled set, so subscribers to
        /// expandedProjectIds see a new value for every toggle.
        /// </summary>
        private protected readonly RelayCommand<long> expandProject;
        /// <summary>
        /// Not assigned in this constructor, so the Select key handler depends on a derived class
        /// setting it before a Select operation arrives.
        /// </summary>
        private protected RelayCommand<IGroupViewModel> selectItem;
        /// <summary>
        /// Null means no row is focused; FocusedIndex hides that state from views.
        /// </summary>
        private protected readonly BehaviorSubject<int?> focusedIndex;

        public ViewModelActivator Activator { get; }
        public IObservable<ImmutableList<IGroupViewModel>> Results { get; }
        public BehaviorRelay<bool> IsDropDownOpen { get; }
        public IObservable<Unit> IsDropDownOpened { get; }
        public IObservable<int> FocusedIndex { get; private set; }
        public BehaviorRelay<DropDownKeyboardOperation> KeyPressed { get; }
        public BehaviorRelay<bool> IsCreateNewProjectButtonVisible { get; }

        public ViewModelInteraction<CreateProjectViewModel, CreateProjectViewModel.Input, TimeEntryUpdate> CreateProjectDialog { get; }

        protected ProjectDropDownViewModelBase(
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService)
        {
            Activator = new ViewModelActivator();
            results = new BehaviorSubject<ImmutableList<IGroupViewModel>>(ImmutableList<IGroupViewModel>.Empty);
            expandedProjectIds = new BehaviorSubject<HashSet<long>>(new HashSet<long>());
            focusedIndex = new BehaviorSubject<int?>(null);
            expandProject = new RelayCommand<long>(projectId => expandedProjectIds.OnNext(toggleExpandedProjects(projectId)));

            Results = results.AsObservable();
            IsDropDownOpen = new BehaviorRelay<bool>(false);
            // Emits only when the relay moves to true, so accepting true twice in a row opens
            // once.
            IsDropDownOpened = IsDropDownOpen.DistinctUntilChanged().Where(isOpen => isOpen).SelectUnit();
            FocusedIndex = focusedIndex.Where(index => index.HasValue).Select(index => index.Value);
            KeyPressed = new BehaviorRelay<DropDownKeyboardOperation>(DropDownKeyboardOperation.None);
            IsCreateNewProjectButtonVisible = new BehaviorRelay<bool>(true);

            CreateProjectDialog = new ViewModelInteraction<CreateProjectViewModel, CreateProjectViewModel.Input, TimeEntryUpdate>(
                input => new CreateProjectViewModel(schedulerProvider, interactorFactory, analyticsService, input));

            // Up and down move the focus over the rows that can take it.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Up || op == DropDownKeyboardOperation.Down)
                .Subscribe(op => focusedIndex.OnNext(results.Value.FocusNextItemIfPossible(focusedIndex.Value, op)));

            // The focused index resolves to a row only if it is within the list and the row can
            // take focus. Otherwise the item is null and is dropped, so nothing is selected.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Select)
                .Select(_ => focusedIndex.Value is { } index ? getFocusableItem(index) : null)
                .WhereNotNull()
                .Subscribe(item => selectItem.Execute(item));

            // Right expands and left collapses the focused project's tasks.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Left || op == DropDownKeyboardOperation.Right)
                .Subscribe(op =>
                {
                    // A null focus, or a focused task or header row, gives no project, so Left and
                    // Right do nothing on those rows.
                    var project = getFocusedProjectItem(results.Value, focusedIndex.Value);
                    // Toggles only when the current state differs from the requested one. For
                    // example, Right on a collapsed project expands it, while Right on an already
                    // expanded project leaves it alone. Left collapses only an expanded project.
                    if (project != null && project.IsExpanded != (op == DropDownKeyboardOperation.Right))
                        expandedProjectIds.OnNext(toggleExpandedProjects(project.Id));
                });

            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Close)
                .Subscribe(_ => IsDropDownOpen.Accept(false));
        }

        /// <summary>
        /// An index at or past the end of the list returns null rather than throwing. For example,
        /// with 3 rows, index 3 gives null.
        /// </summary>
        private IGroupViewModel getFocusableItem(int index)
        {
            if (results.Value.Count <= index)
            {
                return null;
            }

            var item = results.Value[index];

            return item.CanFocus ? item : null;
        }

        /// <summary>
        /// The `as` cast returns null for rows that are not projects.
        /// </summary>
        private static ProjectItemViewModel getFocusedProjectItem(ImmutableList<IGroupViewModel> results, int? focusedIndex)
            => focusedIndex.HasValue ? results[focusedIndex.Value] as ProjectItemViewModel : null;

        /// <summary>
        /// The result is what callers push as the next expanded set.
        /// </summary>
        private protected HashSet<long> toggleExpandedProjects(long projectId)
            => expandedProjectIds.Value.Toggle(projectId);
    }
}
