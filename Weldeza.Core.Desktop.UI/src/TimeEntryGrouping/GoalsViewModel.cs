/*
 * Shows the current workspace's goals as a sorted, bindable collection and keeps the goals
 * section's visibility and expanded state in step with user preferences. On activation it
 * subscribes to streams for the workspace id, preferences and goals, and pushes their values into
 * BehaviorSubjects. Whenever the goals, the workspace id or the duration format changes, the goal
 * view models are rebuilt, diffed into a SourceList and bound to Goals sorted by Id. All
 * subscriptions and the list are released when the view model deactivates. Adding a goal opens an
 * edit dialog for the current workspace.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using System.Collections.ObjectModel;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Extensions;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class GoalsViewModel : ReactiveObject, IGroupViewModel, IActivatableViewModel, ILoadableViewModel
    {
        private ReadOnlyObservableCollection<GoalViewModel> goals;

        private readonly IRootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISetupAssistantService setupAssistantService;
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Holds the user's goals across every workspace. It starts empty, so GoalsCount and the
        /// add-goal limit have a value before activation.
        /// </summary>
        private readonly BehaviorSubject<IImmutableList<Goal>> allUserGoals = new BehaviorSubject<IImmutableList<Goal>>(ImmutableList<Goal>.Empty);
        private readonly BehaviorSubject<IImmutableList<GoalViewModel>> currentWorkspaceGoals = new BehaviorSubject<IImmutableList<GoalViewModel>>(ImmutableList<GoalViewModel>.Empty);
        private readonly BehaviorSubject<bool> hasGoals = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Starts at 1 until the workspace interactor reports the real id.
        /// </summary>
        private readonly BehaviorSubject<long>  currentWorkspaceId = new BehaviorSubject<long>(1L);
        private readonly BehaviorSubject<DurationFormat> durationFormat = new BehaviorSubject<DurationFormat>(DurationFormat.Improved);

        [Reactive]
        public bool IsExpanded { get; set; }

        [Reactive]
        public bool IsVisible { get; set; } = false;
        /// <summary>
        /// A plain property that raises no change notification, unlike IsVisible and IsExpanded.
        /// </summary>
        public bool IsFocused { get; set; } = false;
        public ReactiveCommand<Unit, Unit> AddGoal { get; }
        public ViewModelInteraction<EditGoalViewModel> CreateGoalDialog { get; }
        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        public ReadOnlyObservableCollection<GoalViewModel> Goals => goals;
        public IObservable<bool> HasGoals { get; }
        public IObservable<int> GoalsCount { get; }

        public GoalsViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISetupAssistantService setupAssistantService,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService)
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.setupAssistantService = setupAssistantService;
            this.schedulerProvider = schedulerProvider;

            HasGoals = hasGoals.ObserveOn(schedulerProvider.MainScheduler);
            GoalsCount = allUserGoals.ObserveOn(schedulerProvider.MainScheduler).Select(goals => goals.Count);
            // The limit counts goals in all workspaces, not just the current one. For example,
            // four goals in another workspace disable the command even when this workspace has
            // none.
            var canAddMoreGoals = allUserGoals.Select(goals => goals.Count < 4);
            AddGoal = ReactiveCommand
                .CreateFromTask(addGoal, canAddMoreGoals);

            // The input is built only when the dialog loads, so it uses whichever workspace is
            // current at that moment.
            CreateGoalDialog = new ViewModelInteraction<EditGoalViewModel>(
                () => rootViewModel.Load<EditGoalViewModel, EditGoalViewModelInput>(EditGoalViewModelInput.Create(currentWorkspaceId.Value)));
                        
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            interactorFactory
                .Workspaces
                .ObserveCurrentWorkspaceId()
                .Execute()
                .Subscribe(currentWorkspaceId)
                .DisposeWith(disposable);

            var preferences =
                interactorFactory
                    .Preferences
                    .ObserveChanges()
                    .Execute()
                    .ObserveOn(schedulerProvider.MainScheduler);

            var isVisible =
                preferences.Select(p => p.IsGoalsViewVisible)
                    .DistinctUntilChanged();

            // CombineLatest emits only after both sources have produced a value, so IsVisible
            // stays false until then. After that, it is true only when the preference flag and the
            // setup assistant both allow it.
            isVisible
                .CombineLatest(setupAssistantService.CanRevealGoals, (isViewVisible, canReveal) => isViewVisible && canReveal)
                .Subscribe(isVisible => IsVisible = isVisible)
                .DisposeWith(disposable);

            var isExpanded = preferences.Select(p => p.IsGoalsViewExpanded).DistinctUntilChanged();

            isExpanded
                .Subscribe(isExpanded => IsExpanded = isExpanded)
                .DisposeWith(disposable);

            preferences.Select(p => p.DurationFormat)
                .Subscribe(durationFormat)
                .DisposedBy(disposable);

            // Writes back to preferences only when the local value differs from the stored one.
            // When the expanded state is set from preferences, the values already match, so no
            // update loop starts.
            this.ObservePropertyValue(vm => vm.IsExpanded)
                .WhereLatestFrom(preferences, (isExpanded, p) => isExpanded != p.IsGoalsViewExpanded)
                .Subscribe(updateGoalsViewExpanded)
                .DisposeWith(disposable);

            var dynamicList = new SourceList<GoalViewModel>();

            interactorFactory.Goals.ObserveGoals().Execute()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(allUserGoals)
                .DisposeWith(disposable);

            // A change in any of the three inputs rebuilds every GoalViewModel from scratch.
            allUserGoals.CombineLatest(currentWorkspaceId, durationFormat, getGoalsInWorkspace)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(currentWorkspaceGoals)
                .DisposeWith(disposable);

            currentWorkspaceGoals.Select(goals => goals.Any())
                .Subscribe(hasGoals)
                .DisposeWith(disposable);

            // EditDiff applies only the additions and removals between the new list and the list's
            // current contents, as judged by GoalViewModel equality.
            currentWorkspaceGoals.Subscribe(goals => dynamicList.EditDiff(goals)).DisposeWith(disposable);

            // Sorting by Id keeps the order stable. When a change set holds more than 25 changes,
            // the bound collection gets a single reset instead of individual change notifications.
            dynamicList.Connect()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Sort(SortExpressionComparer<GoalViewModel>.Ascending(vm => vm.Id))
                .Bind(out goals, resetThreshold: 25)
                .Subscribe().DisposeWith(disposable);

            // The list is disposed with the subscriptions, so each activation creates a new list
            // and rebinds the goals field to it.
            dynamicList.DisposeWith(disposable);
        }

        /// <summary>
        /// For example, goals in workspaces 1, 2 and 1 with workspaceId 1 produce two view models,
        /// both using the given duration format.
        /// </summary>
        private ImmutableList<GoalViewModel> getGoalsInWorkspace(IEnumerable<Goal> goals, long workspaceId, DurationFormat durationFormat) =>
            goals.Where(g => g.WorkspaceId == workspaceId)
                .Select(goal => new GoalViewModel(rootViewModel, interactorFactory, goal, durationFormat))
                .ToImmutableList();

        /// <summary>
        /// The DTO sets only the expanded flag.
        /// </summary>
        private void updateGoalsViewExpanded(bool isExpanded) =>
            interactorFactory
                .Preferences
                .Update(new EditPreferencesDto { IsGoalsViewExpanded = isExpanded })
                .Execute();

        private async Task addGoal()
        {
            // The task finishes when the dialog interaction ends. Until then AddGoal keeps
            // executing and cannot start again.
            await CreateGoalDialog.Handle<EditGoalViewModel, Unit>();
        }

        /// <summary>
        /// Equality is decided by type alone, so any two goals groups compare equal whatever their
        /// state.
        /// </summary>
        public bool Equals(IGroupViewModel other)
        {
            return other is GoalsViewModel;
        }
    }
}
