/*
 * Backs a form that edits or creates an autotracking rule. An existing rule view model is cloned
 * for edit mode; otherwise an empty one of the chosen type is built. While the form is active,
 * subscriptions copy the description, billable flag, tags and selected workspace into the current
 * `Rule`. The selected workspace also drives the tag dropdown, the billable permission check and
 * the clearing of tags. `Save` is enabled only while the inner rule view model and the
 * project-or-description rule are both valid. `Save` and `Remove` report their result through
 * `Output`.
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
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Autotracking;
using static Weldeza.Shared.Extensions.CommonFunctions;
using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class AutotrackingRuleEditorViewModel
        : ReactiveObject,
            ILoadableViewModel<AutotrackingRuleEditorViewModelInput>,
            IActivatableViewModel,
            IValidatableViewModel,
            ITagSelectionProvider,
            IObservableOutputViewModel<AutotrackingRuleEditorOutput>
    {
        /// <summary>
        /// `Save` and `Remove` push results here, and `Output` exposes it only as an observable.
        /// </summary>
        private readonly Subject<AutotrackingRuleEditorOutput> output = new Subject<AutotrackingRuleEditorOutput>();

        private readonly IAutotrackingRuleViewModelFactory ruleViewModelFactory;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// Feeds the can-execute state of `Save`, and only the subscription built in
        /// `updateRuleValidation` writes to it.
        /// </summary>
        private readonly Subject<bool> isViewModelValid = new Subject<bool>();
        /// <summary>
        /// Assigning a new subscription disposes the previous one, so only the current
        /// `RuleViewModel` drives `isViewModelValid`.
        /// </summary>
        private readonly SerialDisposable ruleValidationSubscription = new SerialDisposable();

        /// <summary>
        /// Kept for add mode, which reads its keyword and source time entry each time the rule type
        /// is applied.
        /// </summary>
        private readonly AutotrackingRuleEditorViewModelInput input;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        public ValidationContext ValidationContext { get; } = new ValidationContext();

        [Reactive] public IAutotrackingRuleViewModel RuleViewModel { get; private set; }
        [Reactive] public string Description { get; set; }
        [Reactive] public bool IsBillable { get; set; }
        [Reactive] public bool IsBillableEnabled { get; private set; }
        [Reactive] public string IsBillableTooltip { get; private set; }

        public ProjectComboBoxViewModel ProjectComboBoxViewModel { get; private set; }
        public TagsDropDownViewModel TagsDropDown { get; }
        /// <summary>
        /// Maps tag id to tag name. Tags loaded from a rule get empty names because the rule stores
        /// only ids.
        /// </summary>
        [Reactive] public ImmutableDictionary<long, string> Tags { get; private set; } =
            ImmutableDictionary<long, string>.Empty;

        public bool IsInEditMode { get; }
        public bool IsCompactMode { get; }

        /// <summary>
        /// Follows `RuleViewModel`, so replacing the view model also replaces the rule that every
        /// subscription writes into.
        /// </summary>
        public AutotrackingRule Rule => RuleViewModel.Rule;

        public BehaviorRelay<AutotrackingRuleType> RuleType { get; private set; }

        public bool IsRemoveButtonAvailable { get; }

        public string Title { get; }

        public ImmutableList<RuleTypeDropdownItem> RulesTypes => ruleViewModelFactory.RulesTypes;

        public IObservable<AutotrackingRuleEditorOutput> Output { get; }
        public ReactiveCommand<Unit, Unit> Save { get; private set; }
        public ReactiveCommand<Unit, bool> Remove { get; private set; }

        public ValidationHelper ProjectOrDescriptionValidation { get; private set; }
        public RemoveAutotrackingRuleDialogInteraction RemoveAutotrackingRuleDialog { get; }
            = new RemoveAutotrackingRuleDialogInteraction();

        public AutotrackingRuleEditorViewModel(
            IRootViewModel rootViewModel,
            IAutotrackingRuleViewModelFactory ruleViewModelFactory,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            AutotrackingRuleEditorViewModelInput input)
        {
            Ensure.Argument.IsNotNull(input, nameof(input));

            this.input = input;

            // A null clone is what puts the editor in add mode, as the `IsInEditMode` check shows.
            var viewModel = ruleViewModelFactory.Clone(input.Rule);
            this.ruleViewModelFactory = ruleViewModelFactory;
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.analyticsService = analyticsService;

            Output = output.AsObservable();

            ProjectComboBoxViewModel = rootViewModel
                .Load<ProjectComboBoxViewModel, ProjectComboBoxViewModel.Input>(
                    new ProjectComboBoxViewModel.Input(
                        EntityCreationOrigin.AutotrackingRuleEditor,
                        ProjectDropDownViewModel.ShowNoProjectItemIn.AllWorkspaces)
                );

            TagsDropDown = rootViewModel.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(
                new TagsDropDownViewModel.Input(isTagSelected, EntityCreationOrigin.AutotrackingRuleEditor)
            );

            // A keyword that is null, empty or only whitespace leaves compact mode off.
            IsCompactMode = !string.IsNullOrWhiteSpace(input.Keyword);
            IsInEditMode = viewModel != null;
            IsRemoveButtonAvailable = IsInEditMode;
            Title = IsInEditMode
                ? Resources.AutotrackingRuleEditorEditModeTitle
                : Resources.AutotrackingRuleEditorAddModeTitle;

            var ruleType = IsCompactMode
                ? AutotrackingRuleType.AppTitleKeyword
                : AutotrackingRuleType.AtSpecificTime;
            RuleViewModel = viewModel ?? ruleViewModelFactory.CreateEmptyViewModel(ruleType);

            // Seeds the form from the rule; the reverse direction, form to rule, is wired up in
            // `onActivated`.
            Description = Rule.Description;
            IsBillable = Rule.IsBillable;
            Tags = Rule.TagsIds.ToImmutableDictionary(id => id, _ => "");

            // `Save` can run only after `isViewModelValid` has last emitted true.
            Save = ReactiveCommand.Create(save, isViewModelValid);
            Remove = ReactiveCommand.CreateFromTask<bool>(remove);

            // Starts at the rule's own type, which the first emission of the add-mode subscription
            // depends on.
            RuleType = new BehaviorRelay<AutotrackingRuleType>(Rule.Type);
            setupRuleValidation();

            this.WhenActivated(onActivated);
        }

        private async Task onActivated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            // `RuleType` emits its current value on subscribe, so in add mode
            // `setupViewModelForAddMode` runs once at activation even without a user change. That
            // replaces the constructor's empty view model and triggers the compact-mode autofill.
            // Later selections run it only when the type actually differs.
            RuleType
                .Where(_ => !IsInEditMode)
                .DistinctUntilChanged()
                .Subscribe(ruleType => setupViewModelForAddMode(ruleType))
                .DisposeWith(disposable);

            // These fire only on property changes, so when `RuleViewModel` is swapped,
            // `setupViewModelForAddMode` copies the current values into the new rule by hand.
            this.WhenAnyValue(vm => vm.Description)
                .Subscribe(description => Rule.Description = description)
                .DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.IsBillable)
                .Subscribe(isBillable => Rule.IsBillable = isBillable)
                .DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.Tags)
                .Select(tags => tags.Keys.ToImmutableList())
                .Subscribe(tags => Rule.TagsIds = tags)
                .DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.RuleViewModel)
                .Subscribe(updateRuleValidation)
                .DisposeWith(disposable);

            // This id stream skips null workspaces and repeated ids. Each of its consumers below
            // subscribes to it separately.
            var selectedProjectWorkspaceId = this.WhenAnyValue(vm => vm.ProjectComboBoxViewModel.ProjectDropdownViewModel.SelectedWorkspace)
                .WhereNotNull()
                .Select(w => w.Id)
                .DistinctUntilChanged();

            selectedProjectWorkspaceId
                .Subscribe(wId => TagsDropDown.WorkspaceId.Accept(wId))
                .DisposeWith(disposable);

            selectedProjectWorkspaceId
                .Subscribe(wId => Rule.WorkspaceId = wId)
                .DisposeWith(disposable);

            TagsDropDown.TagSelection
                .Subscribe(toggleTag)
                .DisposeWith(disposable);

            // `Switch` drops a pending permission result when another workspace arrives, so only
            // the latest workspace sets the billable state. The result is moved to the main
            // scheduler because it changes bound properties.
            var isBillableFeatureAvailableInUpdatedWorkspace = selectedProjectWorkspaceId
                .Switch(getIsBillableAvailableForWorkspace)
                .ObserveOn(schedulerProvider.MainScheduler);
            isBillableFeatureAvailableInUpdatedWorkspace.Subscribe(updateBillableState)
                .DisposeWith(disposable);

            // `Second` keeps only the availability value, and `updateBillableTooltip` reads
            // `IsBillable` itself. Combining with `IsBillable` just makes a toggle refresh the
            // tooltip.
            this.WhenAnyValue(vm => vm.IsBillable)
                .CombineLatest(isBillableFeatureAvailableInUpdatedWorkspace, Second)
                .Subscribe(updateBillableTooltip)
                .DisposeWith(disposable);

            // The combo box is loaded from the rule first, and then the code waits for the first
            // non-null workspace it reports.
            await ProjectComboBoxViewModel.UpdateFromProjectOrTaskId(Rule.ProjectId, Rule.TaskId, Rule.WorkspaceId);
            var firstEmittedWorkspaceId = await selectedProjectWorkspaceId.FirstAsync();
            // Seeding with that first workspace means the first project selection does not clear
            // tags if it stays in that workspace. Tags are cleared only for updates whose old and
            // new workspace ids differ, for example 3 followed by 7.
            ProjectComboBoxViewModel.ProjectDropdownViewModel.SelectedProject
                .Select(p => p.WorkspaceId)
                .StartWith(firstEmittedWorkspaceId)
                .ObserveUpdates()
                .Where(u => u.Old != u.New)
                .Subscribe(clearSelectedTags)
                .DisposeWith(disposable);
        }

        private async Task setupViewModelForAddMode(AutotrackingRuleType ruleType)
        {
            // Captured before the swap because `Rule` points at the new view model's rule right
            // after the next line.
            var previousRule = Rule;
            RuleViewModel = ruleViewModelFactory.CreateEmptyViewModel(ruleType);
            // The new rule keeps the values the form already shows.
            Rule.Description = Description;
            Rule.IsBillable = IsBillable;
            Rule.TagsIds = Tags.Keys.ToImmutableList();
            // Project, task and workspace are not form properties here, so they come from the rule
            // being replaced.
            Rule.ProjectId = previousRule.ProjectId;
            Rule.TaskId = previousRule.TaskId;
            Rule.WorkspaceId = previousRule.WorkspaceId;

            // Only compact mode with a keyword rule gets autofilled; every other type keeps just
            // the carried-over values.
            if (!(IsCompactMode && RuleViewModel is AppTitleKeywordRuleViewModel keywordViewModel))
            {
                return;
            }

            //Autofill fields when activated from project over time block
            keywordViewModel.Keyword.Set(input.Keyword);
            // A keyword rule opened this way starts without confirmation and does not skip while a
            // timer runs.
            keywordViewModel.Rule.SkipWhenTimerIsRunning = false;
            keywordViewModel.Rule.StartWithoutConfirmation = true;

            // Without a source time entry, only the keyword and the two flags are filled in.
            if (!(input.SourceTimeEntry is TimeEntry timeEntry))
            {
                return;
            }

            // The active subscriptions copy these three properties into `Rule`. Tags from the time
            // entry carry real names, unlike tags loaded from a rule.
            Description = timeEntry.Description;
            IsBillable = timeEntry.IsBillable;
            Tags = timeEntry.Tags.ToImmutableDictionary(tag => tag.Id, tag => tag.Name);
            keywordViewModel.Rule.ProjectId = timeEntry.ProjectId;
            keywordViewModel.Rule.TaskId = timeEntry.TaskId;
            // The project and task are set on the rule before the combo box is refreshed to show
            // them.
            await ProjectComboBoxViewModel.UpdateFromProjectOrTaskId(timeEntry.ProjectId, timeEntry.TaskId, timeEntry.WorkspaceId);
        }

        /// <summary>
        /// Analytics record only newly created rules. The emitted value is the live `Rule` object
        /// the form has been editing.
        /// </summary>
        private void save()
        {
            if (!IsInEditMode)
                analyticsService.Track(new AutoTrackerRuleCreatedEvent("windows"));

            output.OnNext(AutotrackingRuleEditorOutput.Save(Rule));
        }

        private async Task<bool> remove()
        {
            // A dialog result with no value counts as declining, so the command returns false and
            // no `Remove` output is emitted.
            var wantToProceed = (await RemoveAutotrackingRuleDialog.Handle()).GetValueOrDefault();
            if (wantToProceed) output.OnNext(AutotrackingRuleEditorOutput.Remove(Rule));
            analyticsService.Track(new AutoTrackerRuleDeletedEvent("windows"));
            return wantToProceed;
        }

        /// <summary>
        /// Built once in the constructor. The project stream starts with the rule's project id, so
        /// an existing project counts before the user picks anything.
        /// </summary>
        private void setupRuleValidation()
        {
            var currentSelectedProjectId = ProjectComboBoxViewModel
                .ProjectSelected
                .Select(project => project.Id)
                .StartWith(Rule.ProjectId);

            // Valid when the description has non-whitespace text or a project id is present. For
            // example, a blank description with a null project id gives false.
            var ruleContentIsValid = this
                .WhenAnyValue(vm => vm.Description)
                .CombineLatest(currentSelectedProjectId, (description, projectId) =>
                    !string.IsNullOrWhiteSpace(description) || projectId.HasValue
                );

            ProjectOrDescriptionValidation = this.ValidationRule(
                vm => vm.Description,
                ruleContentIsValid,
                Resources.AutotrackingRuleProjectOrDescriptionRequired);
        }

        /// <summary>
        /// Called for every `RuleViewModel` value while active, so validity always pairs the
        /// current inner view model with the project-or-description rule.
        /// </summary>
        private void updateRuleValidation(IAutotrackingRuleViewModel ruleViewModel)
        {
            var projectOrDescValidation = ProjectOrDescriptionValidation
                .ValidationChanged
                .Select(v => v.IsValid);

            ruleValidationSubscription.Disposable = ruleViewModel.IsViewModelValid
                .CombineLatest(projectOrDescValidation, (isViewModelValid, isProjectOrDescriptionValid)
                    => isViewModelValid && isProjectOrDescriptionValid)
                .Subscribe(isViewModelValid);
        }

        /// <summary>
        /// Passed to the tag dropdown so it can mark tags already present in `Tags` as selected.
        /// </summary>
        private bool isTagSelected(Tag tag) => Tags.ContainsKey(tag.Id);

        private void toggleTag(TagItemViewModel tag)
        {
            // Tags are toggled by id: a tag already present is removed, otherwise it is added
            // under the name from the dropdown item.
            Tags = Tags.ContainsKey(tag.Id) ? Tags.Remove(tag.Id) : Tags.Add(tag.Id, tag.Name);
        }

        private void clearSelectedTags() => Tags = ImmutableDictionary<long, string>.Empty;

        /// <summary>
        /// A workspace that raises `MissingEntityException` is treated as lacking the billable
        /// feature instead of failing the stream.
        /// </summary>
        private IObservable<bool> getIsBillableAvailableForWorkspace(long id)
            => interactorFactory
                .Workspaces.IsFeaturePermissionAvailable(id, Feature.Billable)
                .Execute()
                .ToObservable()
                .Catch((MissingEntityException e) => Observable.Return(false));

        private void updateBillableState(bool isBillableEnabled)
        {
            IsBillableEnabled = isBillableEnabled;
            // Disabling also clears the flag (true and false gives false), while enabling leaves
            // the user's current choice unchanged.
            IsBillable &= isBillableEnabled;
        }

        private void updateBillableTooltip(bool isBillableAvailable)
        {
            // When the plan lacks the billable feature, the tooltip explains that instead of
            // showing the billable state.
            if (!isBillableAvailable)
            {
                IsBillableTooltip = Resources.BillableRatesNotOnYourPlan;
                return;
            }

            IsBillableTooltip = IsBillable ? Resources.Billable : Resources.NonBillable;
        }
    }
}
