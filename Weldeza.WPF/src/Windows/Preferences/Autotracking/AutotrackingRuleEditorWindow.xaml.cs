/*
 * Runs the window for adding or editing one autotracking rule. On activation it fills the controls
 * from the view model's Rule, then wires traffic both ways: control events write into Rule and the
 * view model, while switch, description and project changes refresh the formatted rule
 * description. In add mode the rule type dropdown can swap in a new rule view model, and each swap
 * rebuilds the type-specific editor; in edit mode the type is fixed. Compact mode hides the type,
 * trigger and confirmation controls. Save, cancel and a confirmed removal close the window.
 */
#pragma warning disable IDE0060
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ModernWpf.Controls;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using static Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;
using Weldeza.Core.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking;

public partial class AutotrackingRuleEditorWindow : DisposableSubscriptionWindow<AutotrackingRuleEditorViewModel>, ICanAttachDialog
{
    public AutotrackingRuleEditorWindow()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposable)
    {
        projectDropdown.ViewModel = ViewModel.ProjectComboBoxViewModel;
        projectDropdown.PlaceholderText = Shared.Resources.NoProjectSelected;
        tagButton.ViewModel = ViewModel;

        if (ViewModel.IsInEditMode)
        {
            setupEditMode();
        }
        else
        {
            // A separate container lets each add-mode setup drop its own earlier subscriptions
            // without touching the window's others, while adding it to the outer disposable still
            // releases it with them.
            var disposableForAddMode = new CompositeDisposable();
            disposable.Add(disposableForAddMode);
            // WhenAnyValue emits the current value at once, so add mode is set up now and again
            // after every RuleViewModel change.
            ViewModel.WhenAnyValue(vm => vm.RuleViewModel)
                .Subscribe(_ => setupAddMode(disposableForAddMode))
                .DisposeWith(disposable);
        }

        // Compact mode collapses these four parts, leaving the project, description and billable
        // controls.
        conditionTextBlock.Visibility = ViewModel.IsCompactMode.CollapseIfTrue();
        ruleTypeDropdown.Visibility = ViewModel.IsCompactMode.CollapseIfTrue();
        confirmGrid.Visibility = ViewModel.IsCompactMode.CollapseIfTrue();
        triggerGrid.Visibility = ViewModel.IsCompactMode.CollapseIfTrue();

        removeButton.Visibility = ViewModel.IsRemoveButtonAvailable.CollapseIfFalse();
        Title = ViewModel.Title;

        updateControlsAndRuleDescription();

        // Share lets the several subscribers below reuse one underlying subscription per stream
        // instead of each attaching its own handler.
        var descriptionChanges = descriptionTextbox
            .Events()
            .TextChanged
            .SelectValue(() => descriptionTextbox.Text.Trim())
            .DistinctUntilChanged()
            .Share();

        var triggerSwitchChanges = triggerSwitch.ToggleStateChanged().Share();
        var confirmSwitchChanges = confirmSwitch.ToggleStateChanged().Share();
        var projectSelected = ViewModel.ProjectComboBoxViewModel.ProjectSelected.Share();

        descriptionChanges
            .Subscribe(description => ViewModel.Description = description)
            .DisposeWith(disposable);

        triggerSwitchChanges
            .Subscribe(isOn => ViewModel.Rule.SkipWhenTimerIsRunning = !isOn)
            .DisposeWith(disposable);

        confirmSwitchChanges
            .Subscribe(isOn => ViewModel.Rule.StartWithoutConfirmation = isOn)
            .DisposeWith(disposable);

        projectSelected
            .Subscribe(onUpdate)
            .DisposeWith(disposable);

        // The hint shows when no project is chosen: a null project or a null Id gives true, and
        // CollapseIfFalse keeps the hint visible.
        projectSelected
            .Select(project => (project?.Id ?? null) == null)
            .Select(VisibilityConverterExtensions.CollapseIfFalse)
            .BindTo(this, view => view.defaultProjectHint.Visibility)
            .DisposeWith(disposable);

        // These four shared streams drive the same description refresh, so the summary follows
        // every edit made in this window.
        descriptionChanges.WhenAny(triggerSwitchChanges, confirmSwitchChanges, projectSelected)
            .Subscribe(updateRuleDescriptionText)
            .DisposeWith(disposable);

        this
            .Bind(ViewModel, vm => vm.IsBillable, view => view.billableToggleButton.IsChecked)
            .DisposeWith(disposable);

        this
            .OneWayBind(ViewModel, vm => vm.IsBillableEnabled, view => view.billableToggleButton.IsEnabled)
            .DisposeWith(disposable);

        this
            .OneWayBind(ViewModel, vm => vm.IsBillableTooltip, view => view.billableToggleButton.ToolTip)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.Save, v => v.saveButton)
            .DisposeWith(disposable);

        ViewModel.Save
            .Subscribe(Close)
            .DisposeWith(disposable);

        cancelButton.Events().Click
            .Subscribe(_ => Close())
            .DisposeWith(disposable);

        this
            .BindCommand(ViewModel, vm => vm.Remove, v => v.removeButton)
            .DisposeWith(disposable);

        // Remove yields a flag; only a true result closes the window, and false leaves it open.
        ViewModel.Remove
            .Where(CommonFunctions.IsTrue)
            .Subscribe(_ => Close())
            .DisposeWith(disposable);

        // The removal dialog is shown inside this window through AttachDialog, which hosts it on
        // rootGrid.
        ViewModel.RemoveAutotrackingRuleDialog
            .BindToView(this)
            .DisposeWith(disposable);

        this.BindValidationError(
            ViewModel,
            vm => vm.ProjectOrDescriptionValidation,
            view => view.descriptionTextbox)
            .DisposeWith(disposable);
    }

    /// <summary>
    /// The description text is read only after the controls and project lookup have finished.
    /// </summary>
    private async Task updateControlsAndRuleDescription()
    {
        await updateControlsFromRule();

        updateRuleDescriptionText();
    }

    private async Task updateControlsFromRule()
    {
        // A rule without a description shows an empty box rather than null.
        descriptionTextbox.Text = ViewModel.Rule.Description ?? "";

        await ViewModel.ProjectComboBoxViewModel.UpdateFromProjectOrTaskId(
            ViewModel.Rule.ProjectId,
            ViewModel.Rule.TaskId,
            ViewModel.Rule.WorkspaceId);

        triggerSwitch.IsOn = !ViewModel.Rule.SkipWhenTimerIsRunning;
        confirmSwitch.IsOn = ViewModel.Rule.StartWithoutConfirmation;
    }

    /// <summary>
    /// A null project clears every project and task field on the rule and turns billable off.
    /// </summary>
    private void onUpdate(ProjectUpdate project)
    {
        ViewModel.Rule.ProjectId = project?.Id;
        ViewModel.Rule.ProjectName = project?.Name;
        ViewModel.Rule.ProjectColor = project?.Color;
        ViewModel.Rule.ClientName = project?.ClientName;
        ViewModel.Rule.TaskId = project?.Task?.Id;
        ViewModel.Rule.TaskName = project?.Task?.Name;
        ViewModel.Rule.WorkspaceId = project?.WorkspaceId;
        ViewModel.IsBillable = project?.IsBillable ?? false;
    }

    private void setupEditMode()
    {
        // Edit mode lists only the rule's own type, so the dropdown cannot change it.
        ruleTypeDropdown.ItemsSource = ViewModel.RulesTypes
            .Where(ruleTypeDefinition => ViewModel.Rule.Type == ruleTypeDefinition.Type)
            .ToImmutableList();

        ruleTypeDropdown.SelectedValue = ViewModel.Rule.Type;

        setupConcreteRuleEditor();
    }

    /// <summary>
    /// A new rule can still change its type; each type change brings a new rule view model, and
    /// with it this setup again.
    /// </summary>
    private void setupAddMode(CompositeDisposable disposable)
    {
        // Clearing disposes the previous SelectionChanged subscription, so repeated setups do not
        // stack handlers.
        disposable.Clear();

        ruleTypeDropdown.ItemsSource = ViewModel.RulesTypes;
        ruleTypeDropdown.SelectedValue = ViewModel.Rule.Type;
        setupConcreteRuleEditor();
        updateRuleDescriptionText();

        // Only a type different from the current rule's reaches RuleType, so reselecting the same
        // type creates no new rule view model.
        Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                handler => ruleTypeDropdown.SelectionChanged += handler,
                handler => ruleTypeDropdown.SelectionChanged -= handler)
            .Select(_ => ruleTypeDropdown.SelectedValue)
            .OfType<Shared.AutotrackingRuleType>()
            .Where(type => type != ViewModel.Rule.Type)
            .Subscribe(ViewModel.RuleType.Accept)
            .DisposeWith(disposable);
    }

    private void updateRuleDescriptionText() =>
        ruleDescription.FormattedText = ViewModel.RuleViewModel.FormattedDescription;

    /// <summary>
    /// Emptying the container first keeps exactly one editor shown; a rule type with no editor here
    /// throws InvalidOperationException.
    /// </summary>
    private void setupConcreteRuleEditor()
    {
        ruleUiContainer.Children.Clear();

        IRuleEditorBase ruleEditor = ViewModel.Rule.Type switch
        {
            Shared.AutotrackingRuleType.AppTitleKeyword => new AppTitleKeywordRuleEditor(),
            Shared.AutotrackingRuleType.AtSpecificTime => new AtSpecificTimeRuleEditor(),
            _ => throw new InvalidOperationException()
        };

        ((IViewFor)ruleEditor).ViewModel = ViewModel.RuleViewModel;
        // The editor signals when its edits change the rule, and the window then rerenders the
        // description.
        ruleEditor.FormattedTextUpdated.Subscribe(updateRuleDescriptionText);
        ruleUiContainer.Children.Add(ruleEditor as FrameworkElement);
    }

    public IDisposable AttachDialog(ContentDialog contentDialog)
        => contentDialog.AttachTo(rootGrid);

    private Shared.AutotrackingRuleType ruleTypeDropdownSelectedValue()
        => (Shared.AutotrackingRuleType)ruleTypeDropdown.SelectedValue;
}
