/*
 * Code-behind for the dialog that adds or edits one time entry. On activation it copies fixed view
 * model values into the controls once, then binds commands, fields and key shortcuts; every
 * subscription goes into the activation disposable and ends on deactivation. The subject
 * applyFocusedFieldChanges ties the pieces together: saveAndClose and handleDialogClosing fire it
 * first, so the focused field's pending text reaches the view model before Save runs or before the
 * close check. Closing is held with a deferral until the view model decides whether the dialog may
 * close.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModernWpf.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Key = System.Windows.Input.Key;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.WPF.Behaviors;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Views
{
    public partial class EditTimeEntryDialog : ContentDialogViewBase<EditTimeEntryDialogViewModel>
    {
        /// <summary>
        /// Subscribed in bindToEditableTimeEntryViewModel, where each emission asks
        /// getFocusedUiElement which field has focus and hands it to ApplyChanges. A plain Subject
        /// keeps nothing, so anything sent before that subscription exists is dropped.
        /// </summary>
        readonly Subject<Unit> applyFocusedFieldChanges = new Subject<Unit>();

        /// <summary>
        /// Kept as a field so the behavior can be detached before a new one is attached, and again
        /// when the dialog closes.
        /// </summary>
        private TimerDescriptionShortcutBehavior timerDescriptionShortcutBehavior;

        public EditTimeEntryDialog()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                DataContext = ViewModel;

                // Title, button text, delete visibility and error are read once per activation, so
                // later changes to these view model values do not show.
                Title = ViewModel.Title;
                saveButton.Content = ViewModel.SaveButtonText;

                deleteButton.Visibility = ViewModel.IsAddNewTimeEntryMode.CollapseIfTrue();
                // A null, empty or whitespace ErrorMessage gives true, and the error panel
                // collapses.
                errorPanel.Visibility = string.IsNullOrWhiteSpace(ViewModel.ErrorMessage).CollapseIfTrue();
                errorRichTextBlock.FormattedText = ViewModel.ErrorMessage;
                durationComboBox.ViewModel = ViewModel.DurationComboBox;

                ViewModel.HideStartAndEndTimes
                         .Subscribe(updateVisibilityOfTimeControls)
                         .DisposeWith(d);

                // Escape with the calendar open only closes the calendar; marking it handled keeps
                // the key from also closing the dialog.
                startDatePicker.Events().PreviewKeyDown
                               .Subscribe(closeDropDownWithoutClosingDialog)
                               .DisposeWith(d);

                ViewModel.DiscardUnsavedChangesDialog
                         .BindToView(this)
                         .DisposeWith(d);
                ViewModel.EditableTimeEntry.DeleteTimeEntryDialog
                         .BindToView(this)
                         .DisposeWith(d);

                ClickedAway
                    .Subscribe(_ => Hide())
                    .DisposeWith(d);

                this.DialogClosing()
                    .Do(args => handleDialogClosing(args))
                    .Subscribe()
                    .DisposeWith(d);

                ViewModel.CloseDialog
                    .Subscribe(_ => Hide())
                    .DisposeWith(d);

                // Handled is set before the focus filter, so any Enter bubbling to the grid is
                // swallowed, but only Enter from these five fields saves.
                contentGrid.Events().KeyDown
                    .Where(args => args.Key == Key.Enter)
                    .Do(args => args.Handled = true)
                    .Where(_ => descriptionTextBox.IsKeyboardFocused
                                || startTimeTextBox.IsKeyboardFocused
                                || stopTimeTextBox.IsKeyboardFocused
                                || durationTextBox.IsKeyboardFocused
                                || durationComboBox.IsKeyboardFocused)
                    .SelectUnit()
                    .Apply(saveAndClose)
                    .DisposeWith(d);

                // PreviewKeyDown tunnels, so Ctrl+Enter is seen before the focused control. It
                // saves from anywhere in the grid unless the project, sharing or tags popup is
                // open; then the key passes on to that popup and is not marked handled.
                contentGrid.Events().PreviewKeyDown
                    .Where(args => args.Key == Key.Enter)
                    .Where(args => args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)
                                   && !projectButton.projectDropDown.popup.IsOpen
                                   && !timeEntrySharingButton.timeEntriesSharingDropDown.popup.IsOpen
                                   && !tagButton.tagsDropDown.popup.IsOpen)
                    .Do(args => args.Handled = true)
                    .SelectUnit()
                    .Apply(saveAndClose)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.Save, view => view.saveButton)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.EditableTimeEntry.DeleteTimeEntryCommand, view => view.deleteButton)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsBillableEnabled, view => view.billableButton.IsEnabled)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.EditableTimeEntry.IsBillable, view => view.billableButton.IsChecked)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.BillableTooltip, view => view.billableButton.ToolTip)
                    .DisposeWith(d);

                // Two-way, so text typed in the box also flows back into Duration.
                this.Bind(ViewModel, vm => vm.EditableTimeEntry.Duration, view => view.durationTextBox.Text)
                    .DisposeWith(d);

                // Passing d ties the helper's subscriptions to the same activation lifetime.
                bindToEditableTimeEntryViewModel(ViewModel.EditableTimeEntry, d);
            });
        }

        /// <summary>
        /// Times, date and focus of the edited entry, besides what the timer shares.
        /// </summary>
        private void bindToEditableTimeEntryViewModel(EditableTimeEntryViewModel viewModel, CompositeDisposable disposable)
        {
            // The shared helper wires description, its drop-down, project, tags and sharing; the
            // lines below add the controls that belong only to this dialog.
            EditableTimeEntryBindings.Bind(viewModel, descriptionTextBox, descriptionDropDown, projectButton, tagButton,
                timeEntrySharingButton, disposable);

            // View model streams may fire off the UI thread, so they are marshalled before
            // touching the text boxes.
            viewModel.StartTimeString.ObserveOnMainThread().Subscribe(startTimeTextBox.SetText).DisposeWith(disposable);
            viewModel.StopTimeString.ObserveOnMainThread().Subscribe(stopTimeTextBox.SetText).DisposeWith(disposable);
            viewModel.StartDateString.ObserveOnMainThread().Subscribe(updateStartDateString).DisposeWith(disposable);

            // Only the local calendar date of StartTime is used, and it drives both the date
            // picker and the duration combo box.
            viewModel.WhenAnyValue(vm => vm.StartTime)
                .ObserveOnMainThread()
                .Subscribe(start => updateStartDate(start.LocalDateTime.Date))
                .DisposeWith(disposable);

            // Typed times reach the view model only when the box is about to lose focus, not on
            // each keystroke.
            startTimeTextBox.TextOnPreviewLostFocus().Subscribe(viewModel.StartTimeUserInput.Accept).DisposeWith(disposable);
            stopTimeTextBox.TextOnPreviewLostFocus().Subscribe(viewModel.StopTimeUserInput.Accept).DisposeWith(disposable);

            // SelectedDateChanged also fires when updateStartDate sets the picker from the view
            // model. The isStartDateChanged filter stops that date from being sent back as user
            // input.
            Observable.FromEventPattern<SelectionChangedEventArgs>(startDatePicker, nameof(DatePicker.SelectedDateChanged))
                .Select(_ => startDatePicker.SelectedDate)
                .Where(date => date.HasValue && isStartDateChanged(date.Value, viewModel))
                .Subscribe(date => viewModel.StartDateUserInput.Accept(date.Value))
                .DisposeWith(disposable);

            // Enter and Ctrl+Enter first push the field being edited into the view model.
            applyFocusedFieldChanges
                .Select(_ => getFocusedUiElement())
                .Where(element => element.HasValue)
                .Subscribe(element => viewModel.ApplyChanges.Accept(element.Value))
                .DisposeWith(disposable);

            // True on gaining focus, false on losing it, so the view model always knows whether
            // the duration box is being edited.
            Observable.Merge(
                    durationTextBox.Events().GotKeyboardFocus.Select(_ => true),
                    durationTextBox.Events().LostKeyboardFocus.Select(_ => false))
                .Subscribe(viewModel.IsDurationFocused.Accept)
                .DisposeWith(disposable);

            // Each border's visibility follows whether the matching required value is still
            // missing.
            this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsRequiredDescriptionMissing, view => view.descriptionConstraintBorder.Visibility)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsRequiredProjectMissing, view => view.projectConstraintBorder.Visibility)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsRequiredTaskMissing, view => view.taskConstraintBorder.Visibility)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.EditableTimeEntry.IsRequiredTagMissing, view => view.tagConstraintBorder.Visibility)
                .DisposeWith(disposable);

            // A deleted entry also hides the dialog.
            viewModel.TimeEntryWasDeleted
                .ObserveOnMainThread()
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            updateTimerDescriptionShortcutBehavior(viewModel);
            // Only these five click sources get initial focus, which also keeps setInitialFocus
            // from reaching its throwing default branch.
            if (ViewModel.ClickSource is EditTimeEntryUiElement.Description or EditTimeEntryUiElement.Project
                or EditTimeEntryUiElement.Tags or EditTimeEntryUiElement.Billable or EditTimeEntryUiElement.Duration)
                setInitialFocus(viewModel);
        }

        /// <summary>
        /// Only description and duration map to an element. Start and stop times go through their
        /// lost-focus path, so they give null here and the Where in the subscription drops them.
        /// </summary>
        private EditTimeEntryUiElement? getFocusedUiElement()
        {
            if (descriptionTextBox.IsKeyboardFocused)
                return EditTimeEntryUiElement.Description;
            if (durationTextBox.IsKeyboardFocused || durationComboBox.IsKeyboardFocused)
                return EditTimeEntryUiElement.Duration;
            return null;
        }

        private void updateTimerDescriptionShortcutBehavior(IEditableTimeEntryViewModel viewModel)
        {
            // Detaching first keeps repeated activations from leaving several behaviors on the
            // same text box.
            timerDescriptionShortcutBehavior?.Detach();
            timerDescriptionShortcutBehavior = new TimerDescriptionShortcutBehavior(viewModel);
            timerDescriptionShortcutBehavior.Attach(descriptionTextBox);
        }

        private void updateStartDateString(string value)
            => startDatePicker.SetValue(DatePickerHelper.FormattedDateProperty, value);

        private async Task handleDialogClosing(ContentDialogClosingEventArgs args)
        {
            // The focused field is pushed first so TryCloseWithoutSaving judges the latest edits.
            applyFocusedFieldChanges.OnNext(Unit.Default);

            // The deferral holds the close while the check awaits. Cancel set to true keeps the
            // dialog open when the view model refuses to close.
            var deferral = args.GetDeferral();
            var closingEditDialog = await ViewModel.TryCloseWithoutSaving();
            args.Cancel = !closingEditDialog;
            deferral.Complete();

            // The shortcut behavior is detached only when the close goes ahead.
            if (closingEditDialog)
                cleanupOnClose();
        }

        private void setInitialFocus(EditableTimeEntryViewModel viewModel)
        {
            // Project and Tags open their drop-downs through the view model rather than moving
            // focus to a control.
            switch (ViewModel.ClickSource)
            {
                case EditTimeEntryUiElement.Description:
                    descriptionTextBox.FocusDispatched();
                    break;
                case EditTimeEntryUiElement.Project:
                    this.RunDispatched(() => viewModel.ProjectDropDown.IsDropDownOpen.Accept(true));
                    break;
                case EditTimeEntryUiElement.Tags:
                    this.RunDispatched(() => viewModel.TagsDropDown.IsDropDownOpen.Accept(true));
                    break;
                case EditTimeEntryUiElement.Billable:
                    billableButton.FocusDispatched();
                    break;
                case EditTimeEntryUiElement.Duration:
                    durationTextBox.FocusDispatched();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("clickSource");
            }
        }

        private static bool isStartDateChanged(DateTimeOffset newStartDate, EditableTimeEntryViewModel viewModel)
        {
            // Only local calendar dates are compared. A picker date at midnight on the same day as
            // a 14:30 start counts as unchanged, so nothing is sent.
            return newStartDate.ToLocalTime().Date != viewModel.StartTime.ToLocalTime().Date;
        }

        private void closeDropDownWithoutClosingDialog(KeyEventArgs args)
        {
            if (args.Key == Key.Escape && startDatePicker.IsDropDownOpen)
            {
                startDatePicker.IsDropDownOpen = false;
                args.Handled = true;
            }
        }

        private void preventPropagatingEventsFromOpenDescriptionDropdown((KeyEventArgs KeyEventArgs, DropDownKeyboardOperation operation) keyEventDetails)
        {
            // Left and Right pass through untouched; other operations are stopped from propagating
            // only while the description popup is open.
            var (_, operation) = keyEventDetails;
            if (operation == DropDownKeyboardOperation.Left || operation == DropDownKeyboardOperation.Right)
                return;

            if (!descriptionDropDown.popup.IsOpen)
                return;

            keyEventDetails.KeyEventArgs.Handled = true;
        }

        private IDisposable saveAndClose(IObservable<Unit> observable)
            => observable
                .Do(_ => applyFocusedFieldChanges.OnNext(Unit.Default))
                .InvokeCommand(ViewModel.Save);

        private void cleanupOnClose()
        {
            timerDescriptionShortcutBehavior?.Detach();
        }

        private void updateVisibilityOfTimeControls(bool hideStartAndEndTimes)
        {
            startTimeTextBox.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            stopTimeTextBox.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            durationTextBox.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            startDatePicker.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            arrowIcon.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            // The combo box shows exactly when the start, stop and duration fields are hidden, so
            // only one of the two ways of editing time is visible at once.
            durationComboBox.Visibility = hideStartAndEndTimes.CollapseIfFalse();
        }

        private void updateStartDate(DateTime startDate)
        {
            startDatePicker.SelectedDate = startDate;
            // Keeps the combo box date in step with the picker, so either mode shows the same
            // start date.
            durationComboBox.SelectedDate = startDate;
        }
    }
}
