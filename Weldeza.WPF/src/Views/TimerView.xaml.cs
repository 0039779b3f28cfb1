/*
 * Connects a timer control to its view model each time the control is activated. The controls get
 * bindings, commands, pomodoro and manual-mode visibility switches, dialogs, onboarding hints and
 * required-field markers. Bindings and subscriptions made during activation are added to that
 * activation's disposable. Whenever the editable time entry changes, the description, drop-down
 * and property buttons are rebound to it, and the description shortcut behavior is replaced. In
 * Normal visual mode only, the timer grid's width decides whether the properties panel sits beside
 * the timer or wraps below it, and the choice is reported back to the view model.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ModernWpf;
using ModernWpf.Controls.Primitives;
using ReactiveUI;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Core.Analytics;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.WPF.Behaviors;
using Weldeza.WPF.Extensions;
using ControlExtensions = Weldeza.WPF.Extensions.ControlExtensions;
using Weldeza.WPF.Controls;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.WPF.Controllers;

namespace Weldeza.WPF.Views
{
    public partial class TimerView : ReactiveUserControl<TimerViewModel>
    {
        /// <summary>
        /// Holds the shortcut behavior currently attached to the description text box, so it can be
        /// detached before a behavior for a newer editable entry is attached.
        /// </summary>
        private TimerDescriptionShortcutBehavior timerDescriptionShortcutBehavior;
        
        public TimerView()
        {
            InitializeComponent();
            
            // Everything inside runs on each activation and reads ViewModel directly, so it
            // expects the view model to be set by then.
            this.WhenActivated(d =>
            {
                // Hands this view model to the shared cog-wheel menu controller; nothing here
                // undoes that on deactivation.
                CogWheelMenuController.Instance.SetTimerViewModel(ViewModel);

                // Calls bindToEditTimeEntryViewModel with the current EditableTimeEntry and a
                // CompositeDisposable that the callback adds that entry's subscriptions to.
                this.WhenAnyViewModel(view => view.ViewModel.EditableTimeEntry, bindToEditTimeEntryViewModel)
                    .DisposeWith(d);

                // Two-way binding through EditableTimeEntry, so the duration text box follows
                // whichever entry is current.
                this.Bind(
                        ViewModel,
                        vm => vm.EditableTimeEntry.Duration,
                        view => view.startStopDurationEditor.DurationTextBox.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsBillableEnabled, view => view.billableButton.IsEnabled)
                    .DisposeWith(d);
                
                this.Bind(
                        ViewModel,
                        vm => vm.EditableTimeEntry.IsBillable,
                        view => view.billableButton.IsChecked)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.BillableTooltip, view => view.billableButton.ToolTip)
                    .DisposeWith(d);

                this.BindCommand(
                        ViewModel, 
                        vm => vm.StartStop, 
                        view => view.startStopButton)
                    .DisposeWith(d);
                this.BindCommand(
                        ViewModel, 
                        vm => vm.SkipRunningPomodoroSession, 
                        view => view.pomodoroStopButton)
                    .DisposeWith(d);
                
                // Both this subscription and the IsRunning binding below write
                // startStopButton.IsChecked; this one forces it off whenever a reset is signalled.
                ViewModel.ResetStartStopButton
                    .Subscribe(_ => startStopButton.IsChecked = false)
                    .DisposeWith(d);

                ViewModel.IsRunning
                    .BindTo(this, view => view.startStopButton.IsChecked)
                    .DisposeWith(d);

                // The same IsRunning stream also swaps the button label between the Stop and Start
                // resources.
                ViewModel.IsRunning
                    .Select(isRunning => isRunning ? Weldeza.Shared.Resources.Stop : Weldeza.Shared.Resources.Start)
                    .BindTo(this, view => view.startStopButton.Content)
                    .DisposeWith(d);

                Window window = Window.GetWindow(this);

                // Each activation of the hosting window pushes this view's Mode into the
                // LastInteractionTimerViewContainer relay.
                window.Events().Activated
                    .SelectValue(ViewModel.Mode)
                    .SubscribeWithRelay(ViewModel.LastInteractionTimerViewContainer)
                    .DisposeWith(d);
                
                // Only the first window activation after this view activates moves focus to the
                // description, on the main thread.
                window.Events().Activated
                    .Take(1)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(ViewModel.FocusDescription)
                    .DisposeWith(d);
                
                // Ctrl+E anywhere in the window opens the edit time entry dialog.
                window.BindKeyboardShortcut(ViewModel.OpenEditTimeEntryDialogCommand, Key.E, ModifierKeys.Control)
                    .DisposeWith(d);

                // The empty duration box shows a zero duration formatted in the Improved format as
                // its placeholder.
                startStopDurationEditor.DurationTextBox.SetValue(
                    ControlHelper.PlaceholderTextProperty,
                    TimeSpan.Zero.ToFormattedString(DurationFormat.Improved));

                // The stop button inside the duration editor always passes the duration-editor
                // origin as the Stop command parameter.
                this.BindCommand(
                        ViewModel,
                        vm => vm.Stop,
                        view => view.startStopDurationEditor.StopButton,
                        Observable.Return(TimeEntryStopOrigin.TimeEntryStartStopDurationEditor))
                    .DisposeWith(d);

                // Each view model emitted for editing the running entry replaces the duration
                // editor's view model.
                ViewModel.EditRunningTimeEntry
                    .Subscribe(vm => startStopDurationEditor.ViewModel = vm)
                    .DisposeWith(d);

                // The pomodoro bindings are marshalled to the main thread before they touch
                // controls. While a pomodoro runs, the image, the progress text and the pomodoro
                // stop button show, and the duration editor and start/stop button collapse; when
                // it stops, the two sets swap back.
                ViewModel.IsPomodoroTimerRunning
                    .ObserveOnMainThread()
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, view => view.pomodoroImage.Visibility)
                    .DisposeWith(d);

                ViewModel.IsPomodoroTimerRunning
                    .ObserveOnMainThread()
                    .Select(VisibilityConverterExtensions.CollapseIfTrue)
                    .BindTo(this, view => view.startStopDurationEditor.Visibility)
                    .DisposeWith(d);

                ViewModel.IsPomodoroTimerRunning
                    .ObserveOnMainThread()
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, view => view.durationTextBlock.Visibility)
                    .DisposeWith(d);

                ViewModel.IsPomodoroTimerRunning
                    .ObserveOnMainThread()
                    .Select(VisibilityConverterExtensions.CollapseIfTrue)
                    .BindTo(this, view => view.startStopButton.Visibility)
                    .DisposeWith(d);

                ViewModel.IsPomodoroTimerRunning
                    .ObserveOnMainThread()
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, view => view.pomodoroStopButton.Visibility)
                    .DisposeWith(d);

                ViewModel.PomodoroProgressTime
                    .ObserveOnMainThread()
                    .BindTo(this, view => view.durationTextBlock.Text)
                    .DisposeWith(d);
                
                // Focus requests from the view model go to focusPropertyControl, which throws for
                // any property it does not map.
                ViewModel.FocusOnProperty
                    .Subscribe(focusPropertyControl)
                    .DisposeWith(d);

                // Layout switching applies only in Normal mode. A resize of the grid supplies its
                // new width. A resize of the panel re-checks with the grid's current width,
                // because the panel's own width is part of the rule. DistinctUntilChanged moves
                // the panel only when the decision flips.
                if (ViewModel.Mode == TimerViewModel.VisualMode.Normal)
                {
                    Observable.Merge(
                            timerGrid.Events().SizeChanged.Select(e => e.NewSize.Width),
                            propertiesPanel.Events().SizeChanged.Select(_ => timerGrid.ActualWidth))
                        .Select(shouldBePlacedInOneLine)
                        .DistinctUntilChanged()
                        .Subscribe(setTimeEntryPropertiesPanelLocation)
                        .DisposeWith(d);
                }

                ViewModel.OpenEditTimeEntryDialog.BindToView(this)
                    .DisposeWith(d);
                ViewModel.OpenSplitDialog.BindToView(this)
                    .DisposeWith(d);

                // Moves focus to the description through the dispatcher rather than directly.
                ControlExtensions.FocusDispatched(descriptionTextBox);

                // Manual input mode hides the timer grid and shows the manual add button, and
                // timer mode does the reverse.
                ViewModel.IsManualInputMode
                    .Select(VisibilityConverterExtensions.CollapseIfTrue)
                    .BindTo(this, view => view.timerGrid.Visibility)
                    .DisposeWith(d);

                ViewModel.IsManualInputMode
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, view => view.manualAddButton.Visibility)
                    .DisposeWith(d);

                ViewModel.IsManualInputMode
                    .Subscribe(updateInputModeToggle)
                    .DisposeWith(d);

                // Starts updating the tooltip only after manual mode has been true at least once.
                // After that, CombineLatest keeps that true value, so later IsRunning changes
                // still reach the tooltip. Example: manual true and running false clears the
                // tooltip; running becoming true then sets it.
                ViewModel.IsManualInputMode
                    .Where(CommonFunctions.IsTrue)
                    .CombineLatest(ViewModel.IsRunning, CommonFunctions.Second<bool, bool>)
                    .Subscribe(updateManualAddButtonTooltip)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ManualAddEntryCommand, view => view.manualAddButton)
                    .DisposeWith(d);

                // Both radio buttons run SwitchMode, each passing its fixed input mode as the
                // parameter.
                this.BindCommand(ViewModel, vm => vm.SwitchMode, view => view.timerModeRadioButton, Observable.Return(TimeEntryStartStopInputMode.Timer))
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SwitchMode, view => view.manualModeRadioButton, Observable.Return(TimeEntryStartStopInputMode.Manual))
                    .DisposeWith(d);

                // The menu item and the manual add button run the same ManualAddEntryCommand.
                this.BindCommand(ViewModel, vm => vm.ManualAddEntryCommand, view => view.manualModeMenuItem)
                    .DisposeWith(d);

                // Only in Normal mode, the timer mode border and the running entry menu button
                // show opposite to each other depending on IsTimerModeVisible.
                if (ViewModel.Mode == TimerViewModel.VisualMode.Normal)
                {
                    ViewModel.IsTimerModeVisible
                        .Select(VisibilityConverterExtensions.CollapseIfFalse)
                        .BindTo(this, vm => vm.timerModeBorder.Visibility)
                        .DisposeWith(d);

                    ViewModel.IsTimerModeVisible
                        .Select(VisibilityConverterExtensions.CollapseIfTrue)
                        .BindTo(this, vm => vm.runningTimeEntryMenuButton.Visibility)
                        .DisposeWith(d);
                }

                // The pin-as-favorite and split menu items collapse whenever their feature is
                // unavailable.
                ViewModel.AreFavoritesAvailable
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, vm => vm.pinAsFavoriteMenuItem.Visibility)
                    .DisposeWith(d);

                ViewModel.IsSplitTimeEntryAvailable
                    .Select(VisibilityConverterExtensions.CollapseIfFalse)
                    .BindTo(this, vm => vm.splitMenuItem.Visibility)
                    .DisposeWith(d);

                ViewModel.FavoriteAlreadyExistsDialog.BindToView(this)
                    .DisposeWith(d);
                ViewModel.FavoriteMissingDescriptionAndProjectDialog.BindToView(this)
                    .DisposeWith(d);
                ViewModel.SplitTimeEntryRestrictionDialog.BindToView(this)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.PinAsFavoriteCommand, view => view.pinAsFavoriteMenuItem)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SplitTimeEntryCommand, view => view.splitMenuItem)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.Delete, view => view.deleteMenuItem)
                    .DisposeWith(d);

                // Onboarding hints bind only in Normal mode; the required-field bindings apply in
                // every mode.
                bindOnboarding(d);
                bindRequiredFields(d);
            });
        }

        /// <summary>
        /// The running entry's description, drop-down and property buttons follow whichever editable
        /// entry the timer shows.
        /// </summary>
        private void bindToEditTimeEntryViewModel(IEditableTimeEntryViewModel viewModel, System.Reactive.Disposables.CompositeDisposable d)
        {
            // A null entry binds nothing, and the previously attached shortcut behavior stays in
            // place.
            if (viewModel == null)
                return;

            // Shared helper that wires the description text box, drop-down and the project, tag
            // and sharing buttons to this entry.
            EditableTimeEntryBindings.Bind(viewModel, descriptionTextBox, descriptionDropDown, projectButton, tagButton,
                timeEntrySharingButton, d);

            // Reports keyboard focus of the duration box to the entry's IsDurationFocused: true on
            // gaining focus, false on losing it.
            Observable.Merge(
                    startStopDurationEditor.DurationTextBox.Events().GotKeyboardFocus.Select(_ => true),
                    startStopDurationEditor.DurationTextBox.Events().LostKeyboardFocus.Select(_ => false))
                .Subscribe(viewModel.IsDurationFocused.Accept)
                .DisposeWith(d);

            updateTimerDescriptionShortcutBehavior(viewModel);
        }

        /// <summary>
        /// Blocks the start/stop button and marks the missing required description, project or
        /// task, and tag fields, all read through the current EditableTimeEntry.
        /// </summary>
        private void bindRequiredFields(System.Reactive.Disposables.CompositeDisposable d)
        {
            // PreviewMouseDown tunnels before the button handles the click, so marking it handled
            // here stops a click while execution is disabled.
            startStopButton.Events().PreviewMouseDown
                .Subscribe(preventEventWhenStartStopButtonExecutionIsDisabled)
                .DisposeWith(d);
            
            // The button's IsEnabled is the inverse of DisableStartStopButtonExecution.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.DisableStartStopButtonExecution,
                    view => view.startStopButton.IsEnabled,
                    isDisabled => !isDisabled)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.IsRequiredDescriptionMissing,
                    view => view.descriptionTextBoxRequiredTag.Visibility)
                .DisposeWith(d);
            
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.IsRequiredProjectOrTaskMissing,
                    view => view.projectButtonRequiredTag.Visibility)
                .DisposeWith(d);
            
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.IsRequiredTagMissing,
                    view => view.tagButtonRequiredTag.Visibility)
                .DisposeWith(d);

            // One RequiredFieldsMissingTooltip value is shown on the start/stop button and on all
            // three required-field tags.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.RequiredFieldsMissingTooltip,
                    view => view.startStopButton.ToolTip)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.RequiredFieldsMissingTooltip,
                    view => view.descriptionTextBoxRequiredTag.ToolTip)
                .DisposeWith(d);
            
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.RequiredFieldsMissingTooltip,
                    view => view.projectButtonRequiredTag.ToolTip)
                .DisposeWith(d);
            
            this.OneWayBind(
                    ViewModel,
                    vm => vm.EditableTimeEntry.RequiredFieldsMissingTooltip,
                    view => view.tagButtonRequiredTag.ToolTip)
                .DisposeWith(d);
        }

        /// <summary>
        /// Reads the flag at the moment of the mouse press instead of a cached value, so it follows
        /// the entry bound at that time.
        /// </summary>
        private void preventEventWhenStartStopButtonExecutionIsDisabled(MouseButtonEventArgs args)
        {
            if (ViewModel.EditableTimeEntry.DisableStartStopButtonExecution)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Each hint popup's IsOpen follows its own flag from the onboarding view model, and each
        /// hint gets the actions for skipping its step and dismissing its flow.
        /// </summary>
        private void bindOnboarding(System.Reactive.Disposables.CompositeDisposable d)
        {
            if (ViewModel.Mode != TimerViewModel.VisualMode.Normal)
                return;

            ViewModel.TimerOnboardingViewModel.ShowDescriptionHint
                .BindTo(this, view => view.onboardingHintDescription.IsOpen)
                .DisposeWith(d);

            ViewModel.TimerOnboardingViewModel.ShowStartButtonHint
                .BindTo(this, view => view.onboardingHintStart.IsOpen)
                .DisposeWith(d);

            ViewModel.TimerOnboardingViewModel.ShowProjectButtonHint
                .BindTo(this, view => view.onboardingHintProject.IsOpen)
                .DisposeWith(d);
            
            ViewModel.TimerOnboardingViewModel.ShowTagsButtonHint
                .BindTo(this, view => view.onboardingHintTag.IsOpen)
                .DisposeWith(d);

            ViewModel.TimerOnboardingViewModel.ShowBillableButtonHint
                .BindTo(this, view => view.onboardingHintBillable.IsOpen)
                .DisposeWith(d);

            ViewModel.TimerOnboardingViewModel.ShowStopButtonHint
                .BindTo(this, view => view.onboardingHintStop.IsOpen)
                .DisposeWith(d);

            ViewModel.TimerOnboardingViewModel.ShowTimeEntrySharingPlusShortcutHint
                .BindTo(this, view => view.onboardingHintShareTimeEntriesPlus.IsOpen)
                .DisposeWith(d);
            
            // Every basic hint shares DismissBasicOnboarding; only the sharing hint uses
            // DismissTimeEntrySharingOnboarding.
            onboardingHintDescription.SkipStep = ViewModel.TimerOnboardingViewModel.SkipDescriptionHint;
            onboardingHintDescription.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintStart.SkipStep = ViewModel.TimerOnboardingViewModel.SkipStartHint;
            onboardingHintStart.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintProject.SkipStep = ViewModel.TimerOnboardingViewModel.SkipProjectHint;
            onboardingHintProject.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintTag.SkipStep = ViewModel.TimerOnboardingViewModel.SkipTagHint;
            onboardingHintTag.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintBillable.SkipStep = ViewModel.TimerOnboardingViewModel.SkipBillableHint;
            onboardingHintBillable.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintStop.SkipStep = ViewModel.TimerOnboardingViewModel.SkipStopHint;
            onboardingHintStop.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissBasicOnboarding;

            onboardingHintShareTimeEntriesPlus.SkipStep = ViewModel.TimerOnboardingViewModel.SkipTimeEntrySharingPlusHint;
            onboardingHintShareTimeEntriesPlus.DismissFlow = ViewModel.TimerOnboardingViewModel.DismissTimeEntrySharingOnboarding;
        }

        /// <summary>
        /// When focused, puts the caret after the last character and scrolls as far right as
        /// possible with double.MaxValue, so the end of the text is visible. When unfocused,
        /// returns the caret and scroll to the start.
        /// </summary>
        private void setDescriptionTextBoxCaretPositionAndScroll(bool isFocused)
        {
            descriptionTextBox.CaretIndex = isFocused ? descriptionTextBox.Text.Length : 0;
            descriptionTextBox.ScrollToHorizontalOffset(isFocused ? double.MaxValue : 0);
        }

        /// <summary>
        /// Detaches the previous behavior before attaching the new one, so only one behavior
        /// listens on the text box at a time; the null check covers the first call.
        /// </summary>
        private void updateTimerDescriptionShortcutBehavior(IEditableTimeEntryViewModel viewModel)
        {
            timerDescriptionShortcutBehavior?.Detach();
            
            timerDescriptionShortcutBehavior = new TimerDescriptionShortcutBehavior(viewModel);
            timerDescriptionShortcutBehavior.Attach(descriptionTextBox);
        }

        /// <summary>
        /// One line only if at least 400 units remain beside the panel. Example: grid 900 and panel
        /// 450 leaves 450, so one line; grid 800 leaves 350, so the panel wraps.
        /// </summary>
        private bool shouldBePlacedInOneLine(double width)
            => width - propertiesPanel.ActualWidth >= 400;

        /// <summary>
        /// Moves the panel within timerGrid and tells the view model which layout is in use through
        /// ButtonsPositionRelay.
        /// </summary>
        private void setTimeEntryPropertiesPanelLocation(bool shouldBePlacedInOneLine)
        {
            if (shouldBePlacedInOneLine)
            {
                // One line: row 0, column 2, spanning a single column.
                propertiesPanel.SetGridPosition(row: 0, col: 2, colSpan: 1);
                propertiesPanel.Margin = new Thickness(left: 6, top: 0, right: 4, bottom: 0);
                ViewModel.ButtonsPositionRelay.Accept(TimerViewModel.ButtonsPosition.SameLine);
            }
            else
            {
                // Wrapped: row 1, starting at column 0 and spanning every column of the grid, with
                // a larger left and top margin.
                propertiesPanel.SetGridPosition(row: 1, col: 0, colSpan: timerGrid.ColumnDefinitions.Count);
                propertiesPanel.Margin = new Thickness(left: 18, top: 12, right: 12, bottom: 0);
                ViewModel.ButtonsPositionRelay.Accept(TimerViewModel.ButtonsPosition.Wrapped);
            }
        }

        /// <summary>
        /// Maps a requested property to its control: Control to the grid, Description to the text
        /// box, Duration to the duration box.
        /// </summary>
        private void focusPropertyControl(TimerViewModel.FocusedProperty property)
        {
            UIElement control;
            
            switch (property)
            {
                case TimerViewModel.FocusedProperty.Control:
                    control = timerGrid;
                    break;
                case TimerViewModel.FocusedProperty.Description:
                    control = descriptionTextBox;
                    break;
                case TimerViewModel.FocusedProperty.Duration:
                    control = startStopDurationEditor.DurationTextBox;
                    break;
                default:
                    // Any other value is rejected.
                    throw new ArgumentException("property is not focusable");
            }
            
            control.Focus();
        }

        /// <summary>
        /// Keeps the two radio buttons mutually exclusive to match the view model's mode.
        /// </summary>
        private void updateInputModeToggle(bool isManualMode)
        {
            manualModeRadioButton.IsChecked = isManualMode;
            timerModeRadioButton.IsChecked = !isManualMode;
        }

        private void updateManualAddButtonTooltip(bool isRunning)
        {
            // The tooltip shows only while a time entry is running; a null value removes it
            // otherwise.
            manualAddButton.ToolTip = !isRunning ? null : new ToolTip
            {
                Content = Weldeza.Shared.Resources.ManualAddButtonTooltip
            };
        }
    }
}
