/*
 * Backs the dialog that creates a new goal or edits an existing one. The constructor sets
 * defaults, loads the tag and project dropdowns, and then copies any existing goal's values over
 * the defaults. Activation wires the live parts: save enablement, billable availability per
 * workspace, workspace id passed to both dropdowns, project selection mirrored locally, and tag
 * toggling. SaveGoal sends an update DTO when a goal was passed in, and a create DTO otherwise.
 * The shared state read at save time is Tags, selectedProjects and currentWorkspaceId.
 */
using Weldeza.Shared.Extensions;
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
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using static Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Helper;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Goals;
using Weldeza.Shared.Model.Extensions;
using ShareResources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class EditGoalViewModel : ReactiveObject, ILoadableViewModel<EditGoalViewModelInput>, IValidatableViewModel, ITagSelectionProvider, IActivatableViewModel
    {
        /// <summary>
        /// Display wrapper for a comparison; reading Text for any value other than the two handled
        /// ones throws NotSupportedException, and the constructor only builds those two.
        /// </summary>
        public record ComparisonViewModel(GoalComparison Comparison)
        {
            public string Text => Comparison switch
            {
                GoalComparison.MoreThan => ShareResources.AtLeast,
                GoalComparison.LessThan => ShareResources.LessThan,
                _ => throw new NotSupportedException(nameof(Comparison)),
            };
        }
        
        /// <summary>
        /// Display wrapper for a recurrence; Text throws for values outside the three listed,
        /// matching the three the constructor offers.
        /// </summary>
        public record RecurrenceViewModel(GoalRecurrence Recurrence)
        {
            public string Text => Recurrence switch
            {
                GoalRecurrence.Daily => ShareResources.Daily,
                GoalRecurrence.DailyWorkdays => ShareResources.DailyWorkDays,
                GoalRecurrence.Weekly => ShareResources.Weekly,
                _ => throw new NotSupportedException(nameof(Recurrence)),
            };
        }

        private readonly Goal goalToEdit;
        /// <summary>
        /// Emits once per cancel; exposed through AsObservable so listeners can only observe it,
        /// not push into it.
        /// </summary>
        private readonly Subject<Unit> closeDialog = new Subject<Unit>();
        /// <summary>
        /// A BehaviorSubject, so each dropdown subscription made on activation receives the input
        /// workspace at once, and createGoal can read Value synchronously.
        /// </summary>
        private readonly BehaviorSubject<long> currentWorkspaceId;
        /// <summary>
        /// Starts empty and is filled only while activated, from the project dropdown; createGoal
        /// reads its current Value.
        /// </summary>
        private readonly BehaviorSubject<ImmutableList<ProjectUpdate>> selectedProjects;
        /// <summary>
        /// A plain Subject, so it emits nothing before activation; values come from hasNeededData.
        /// </summary>
        private readonly Subject<bool> canSaveGoal = new Subject<bool>();
        
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IAnalyticsService analyticsService;

        public ViewModelActivator Activator { get; } = new();
        public ValidationContext ValidationContext { get; } = new();

        public RelayCommand CancelDialog { get; }

        public IObservable<Unit> CloseDialog { get; }
        
        [Reactive] public string Name { get; set; }
        [Reactive] public GoalIcon Icon { get; set; }
        public GoalIcon[] Icons { get; }
        [Reactive] public GoalComparison Comparison { get; set; }
        public ComparisonViewModel[] Comparisons { get; }
        [Reactive] public GoalRecurrence Recurrence { get; set; }
        public RecurrenceViewModel[] Recurrences { get; }
        
        public TagsDropDownViewModel TagsDropDown { get; }
        /// <summary>
        /// Tag id to name; replaced with a new immutable instance on each toggle so the reactive
        /// setter raises a change.
        /// </summary>
        [Reactive] public ImmutableDictionary<long, string> Tags { get; private set; }
        [Reactive] public bool IsBillable { get; set; }
        /// <summary>
        /// True only for new goals in a workspace whose plan allows billable.
        /// </summary>
        [Reactive] public bool IsBillableEnabled { get; private set; }
        [Reactive] public string IsBillableTooltip { get; private set; }
        /// <summary>
        /// Null until the user enters a duration, which keeps saving disabled.
        /// </summary>
        [Reactive] public double? DurationInHours { get; set; }
        /// <summary>
        /// 24 for daily recurrences, 168 for weekly, set from Recurrence after activation.
        /// </summary>
        [Reactive] public double MaxDurationInHours { get; set; }
        [Reactive] public DateTime? EndDate { get; set; }
        [Reactive] public bool NoEndDate { get; set; }

        public bool IsEdit => goalToEdit != null;
        public string TagsTooltipText { get; private set; }
        public string ProjectTooltipText { get; private set; }

        public ReactiveCommand<Unit, long?> SaveGoal { get; }
        public MultiProjectDropDownViewModel ProjectsDropDown { get; }

        public EditGoalViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            EditGoalViewModelInput input)
        {
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.analyticsService = analyticsService;

            goalToEdit = input.GoalToEdit;
            currentWorkspaceId = new BehaviorSubject<long>(input.WorkspaceId);
            selectedProjects = new BehaviorSubject<ImmutableList<ProjectUpdate>>(ImmutableList<ProjectUpdate>.Empty);

            CancelDialog = new RelayCommand(triggerCloseDialog);
            CloseDialog = closeDialog.AsObservable();

            // All enum values are offered; a new goal takes the first as its icon.
            Icons = Enum.GetValues<GoalIcon>();
            Comparisons = new[] { GoalComparison.MoreThan, GoalComparison.LessThan }
                .Select(comparison => new ComparisonViewModel(comparison)).ToArray();
            Recurrences = new[] { GoalRecurrence.Daily, GoalRecurrence.DailyWorkdays, GoalRecurrence.Weekly }
                .Select(recurrence => new RecurrenceViewModel(recurrence)).ToArray();

            // A new goal starts as a daily "at least" goal without an end date.
            Icon = Icons.First();
            Comparison = GoalComparison.MoreThan;
            Recurrence = GoalRecurrence.Daily;
            NoEndDate = true;
            Tags = ImmutableDictionary<long, string>.Empty;

            // The isTagSelected callback lets the dropdown query the current Tags map, not a
            // snapshot.
            TagsDropDown = rootViewModel.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(
                new TagsDropDownViewModel.Input(isTagSelected, EntityCreationOrigin.EditGoalView));
            ProjectsDropDown = rootViewModel.Load<MultiProjectDropDownViewModel, MultiProjectDropDownViewModelInput>(
                getProjectDropdownInput());

            // Can execute only as canSaveGoal reports, and that signal is live only while
            // activated.
            SaveGoal = ReactiveCommand.CreateFromTask(saveGoal, canSaveGoal);

            // Runs after defaults are set, so an edited goal's values overwrite them.
            populateProperties();

            this.WhenActivated(onActivated);
        }

        private MultiProjectDropDownViewModelInput getProjectDropdownInput()
        {
            // A new goal gets a dropdown with nothing preselected.
            if (goalToEdit is null)
                return MultiProjectDropDownViewModelInput.Empty(EntityCreationOrigin.EditGoalView);
            
            // A task's parent project counts as selected even when it is missing from ProjectIds;
            // the set removes duplicates, e.g. ProjectIds [1] with tasks in projects 1 and 2 gives
            // {1, 2}.
            var alreadySelectedProjectIdsHash = goalToEdit.ProjectIds
                .Concat(goalToEdit.Tasks.Select(t => t.ProjectId))
                .ToImmutableHashSet();
            
            var alreadySelectedTaskIdsHash = ImmutableHashSet.Create(goalToEdit.TaskIds.ToArray());

            return new MultiProjectDropDownViewModelInput(
                EntityCreationOrigin.EditGoalView,
                alreadySelectedProjectIdsHash,
                alreadySelectedTaskIdsHash
            );
        }

        private void populateProperties()
        {
            // For a new goal the constructor defaults stand.
            if (goalToEdit is null) return;
            
            Name = goalToEdit.Name;
            Icon = goalToEdit.Icon;
            Comparison = goalToEdit.Comparison;
            Recurrence = goalToEdit.Recurrence;
            
            // A missing billable flag reads as not billable.
            IsBillable = goalToEdit.IsBillable ?? false;
            // The target TimeSpan becomes fractional hours, e.g. 1h30m gives 1.5.
            DurationInHours = goalToEdit.Target.TotalHours;
            // Only the DateTime part of the offset value is kept; NoEndDate is set to match
            // whether an end date exists.
            EndDate = goalToEdit.EndDate?.DateTime;
            NoEndDate = !goalToEdit.EndDate.HasValue;
            
            Tags = goalToEdit.Tags.ToImmutableDictionary(tag => tag.Id, tag => tag.Name);
            // Null rather than empty text when the goal has no tags.
            TagsTooltipText = Tags.Any() ? Tags.Values.FormatTags() : null;
            
            ProjectTooltipText = getProjectTooltipText(goalToEdit);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // WhenAnyValue emits the current values immediately and again on any change of the
            // four, so save enablement is set as soon as the view activates.
            this.WhenAnyValue(
                    vm => vm.Name,
                    vm => vm.NoEndDate,
                    vm => vm.EndDate,
                    vm => vm.DurationInHours,
                    hasNeededData)
                .Subscribe(canSaveGoal)
                .DisposeWith(disposable);
            
            // DistinctUntilChanged skips repeat queries for the same workspace, Switch drops the
            // answer of an older workspace's query once a newer one starts, and results land on
            // the main scheduler because they set bound properties.
            var isBillableAvailableForCurrentWorkspace = currentWorkspaceId
                .DistinctUntilChanged()
                .Select(getIsBillableAvailableForWorkspace)
                .Switch()
                .ObserveOn(schedulerProvider.MainScheduler);

            // Editing keeps billable disabled whatever the plan allows.
            isBillableAvailableForCurrentWorkspace.Subscribe(
                    isBillableAvailable => IsBillableEnabled = isBillableAvailable && !IsEdit)
                .DisposeWith(disposable);

            // Only availability is passed on, but a change of IsBillable re-runs the tooltip so
            // its text follows the checkbox; no tooltip is set until the first availability result
            // arrives.
            this.WhenAnyValue(vm => vm.IsBillable)
                .CombineLatest(isBillableAvailableForCurrentWorkspace, CommonFunctions.Second)
                .Subscribe(updateBillableTooltip)
                .DisposeWith(disposable);

            currentWorkspaceId
                .Subscribe(id => TagsDropDown.WorkspaceId.Accept(id))
                .DisposeWith(disposable);

            currentWorkspaceId
                .Subscribe(id => ProjectsDropDown.WorkspaceId.Accept(id))
                .DisposeWith(disposable);

            // Keeps the local subject in step with the dropdown so the selection can be read at
            // save time.
            ProjectsDropDown.SelectedProjects.Subscribe(selectedProjects).DisposeWith(disposable);

            TagsDropDown.TagSelection.Subscribe(toggleTag).DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.Recurrence)
                .Subscribe(updateMaxDurationInHours)
                .DisposeWith(disposable);
            
            // Recorded on every activation of the view.
            analyticsService.Track(new ScreenVisitedEvent(AppScreen.EditGoal));
        }

        private void updateBillableTooltip(bool isBillableAvailable)
        {
            // When the plan lacks billable rates, that message replaces the billable state text.
            if (!isBillableAvailable)
            {
                IsBillableTooltip = ShareResources.BillableRatesNotOnYourPlan;
            }
            else
            {
                // Shows the billable label when checked, and the combined billable and
                // non-billable label when not.
                IsBillableTooltip = IsBillable
                    ? ShareResources.Billable
                    : $"{ShareResources.Billable} {ShareResources.And} {ShareResources.NonBillable}";
            }
        }
        
        private bool isTagSelected(Shared.Models.Tag tag) => Tags.ContainsKey(tag.Id);

        /// <summary>
        /// Removes a tag that is present and adds one that is not; the containment check prevents
        /// ImmutableDictionary.Add from throwing on a duplicate key.
        /// </summary>
        private void toggleTag(TagItemViewModel tag)
        {
            Tags = Tags.ContainsKey(tag.Id)
                ? Tags.Remove(tag.Id)
                : Tags.Add(tag.Id, tag.Name);
        }

        private async Task<long?> saveGoal()
        {
            long? goalId;
            
            if (IsEdit)
                goalId = await updateGoal();
            else
                goalId = await createGoal();
            
            return goalId;
        }

        /// <summary>
        /// Builds the full creation DTO from the current form state and workspace.
        /// </summary>
        private async Task<long?> createGoal()
        {
            var goalDto = new CreateGoalDto(
                    Name,
                    Icon,
                    TimeSpan.FromHours(DurationInHours!.Value),
                    Comparison,
                    Recurrence,
                    IsBillable ? true : null,
                    getEndDate(),
                    selectedProjects.Value.Select(p => p.Id).OfType<long>(),
                    selectedProjects.Value.Select(p => p.Task?.Id).OfType<long>(),
                    Tags.Keys,
                    currentWorkspaceId.Value)
                ;

            // The returned id is null when the interactor yields no goal.
            var goal = await interactorFactory.Goals.Create(goalDto).Execute();
            return goal?.Id;
        }
        
        private async Task<long?> updateGoal()
        {
            // Returns null without calling the interactor when there is no goal to update.
            if (goalToEdit == null)
                return null;
            
            // Carries id, name, icon, target, comparison and end date; billable, recurrence,
            // projects and tags are not part of this DTO.
            var goalDto = new UpdateGoalDto(
                goalToEdit.Id,
                Name,
                Icon,
                TimeSpan.FromHours(DurationInHours!.Value),
                Comparison,
                getEndDate()
            );
            
            var goal = await interactorFactory.Goals.Update(goalDto).Execute();
            return goal?.Id;
        }
        
        /// <summary>
        /// Example: name "Write", NoEndDate false, no end date, duration 2 gives false until an end
        /// date is picked.
        /// </summary>
        private static bool hasNeededData(string name, bool noEndDate, DateTime? endDate, double? duration)
        {
            var nameNotEmpty = !string.IsNullOrWhiteSpace(name);
            var hasValidEndDate = noEndDate || endDate.HasValue;
            var hasValidDuration = duration.HasValue;
            return nameNotEmpty && hasValidEndDate && hasValidDuration;
        }

        /// <summary>
        /// Daily and workday recurrences are capped at one day of hours; any other recurrence,
        /// including weekly, at seven days.
        /// </summary>
        private void updateMaxDurationInHours(GoalRecurrence recurrence)
        {
            MaxDurationInHours = recurrence switch
            {
                GoalRecurrence.Daily or GoalRecurrence.DailyWorkdays => 24,
                _ => 24 * 7
            };
        }

        /// <summary>
        /// Produces entries like "Design : Mockups : Review • Acme", one per project with its tasks
        /// and optional client, joined by commas.
        /// </summary>
        private string getProjectTooltipText(Goal goal)
        {
            var projectStrings = new List<string>();
            
            foreach (var project in goal.Projects)
            {
                var projectString = new System.Text.StringBuilder();
                projectString.Append(project.Name);
                
                // Find tasks for this project
                var projectTasks = goal.Tasks.Where(t => t.ProjectId == project.Id);
                foreach (var task in projectTasks)
                {
                    projectString.Append($" : {task.Name}");
                }
                
                // Add client if exists
                var clientName = project.Client?.Name;
                if (!string.IsNullOrEmpty(clientName))
                    projectString.Append($" • {clientName}");
                
                projectStrings.Add(projectString.ToString());
            }
            
            // Null when the goal has no projects, so no tooltip is shown.
            return projectStrings.Any() ? string.Join(", ", projectStrings) : null;
        }

        /// <summary>
        /// Wraps the one-shot permission query as an observable so Switch can replace it when the
        /// workspace changes.
        /// </summary>
        private IObservable<bool> getIsBillableAvailableForWorkspace(long id)
            => interactorFactory.Workspaces.IsFeaturePermissionAvailable(id, Feature.Billable).Execute().ToObservable();

        private DateTimeOffset? getEndDate()
        {
            // Null when "no end date" is set or no date was picked; otherwise the picked clock
            // time is taken as UTC, e.g. 14:00 becomes 14:00 +00:00.
            return NoEndDate ? null : EndDate.HasValue ? new DateTimeOffset(EndDate.Value, TimeSpan.Zero) : null;
        }

        private void triggerCloseDialog()
        {
            // Pushes the signal that observers of CloseDialog receive.
            closeDialog.OnNext(Unit.Default);
        }
    }
}
