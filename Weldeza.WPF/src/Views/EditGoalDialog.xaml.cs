/*
 * Wires a goal create-or-edit dialog to its view model each time the view is activated. Controls
 * are bound two-way or one-way, combo boxes get their option lists, and key presses are routed to
 * commands or to the date picker. Each subscription is added to the activation's disposable, so it
 * ends when the view deactivates. In edit mode the project, tag and recurrence pickers are locked,
 * the save button reads Save instead of Create, and a restriction note is shown. The dialog hides
 * itself on a close request, on a save result that passes WhereHasValue, or on a click outside it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Goals;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Views
{
    public partial class EditGoalDialog : ContentDialogViewBase<EditGoalViewModel>
    {
        public EditGoalDialog() : base()
        {
            InitializeComponent();

            // ViewModel is used at once inside onActivated, so it must be set before activation.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            DataContext = ViewModel;

            // The project and tag can be chosen only when a goal is being created, not when it is
            // edited.
            ProjectButton.IsSelectionEnabled = !ViewModel.IsEdit;
            ProjectButton.ViewModel = ViewModel.ProjectsDropDown;
            ProjectButton.ToolTip = ViewModel.ProjectTooltipText;

            TagButton.IsSelectionEnabled = !ViewModel.IsEdit;
            TagButton.ViewModel = ViewModel;
            TagButton.ToolTip = ViewModel.TagsTooltipText;

            SaveGoalButton.Content = ViewModel.IsEdit ? Shared.Resources.Save : Shared.Resources.Create;

            // Close requests and save results share one hide path. Save results that WhereHasValue
            // filters out leave the dialog open.
            ViewModel
                .CloseDialog
                .Merge(ViewModel.SaveGoal.WhereHasValue().SelectUnit())
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.Name, view => view.NameTextBox.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.IsBillable, view => view.IsBillableToggleButton.IsChecked)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.IsBillableEnabled, view => view.IsBillableToggleButton.IsEnabled)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.IsBillableTooltip, view => view.IsBillableToggleButton.ToolTip)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.DurationInHours, view => view.DurationTextBox.Text)
                .DisposeWith(disposable);

            // The picker's calendar starts at the current moment, so earlier dates cannot be
            // browsed to.
            EndDatePicker.DisplayDateStart = DateTime.Now;

            this.Bind(ViewModel, vm => vm.EndDate, view => view.EndDatePicker.SelectedDate)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.NoEndDate, view => view.NoEndDateCheckBox.IsChecked)
                .DisposeWith(disposable);

            IconComboBox.ItemsSource = ViewModel.Icons;
            this.Bind(
                ViewModel,
                vm => vm.Icon,
                view => view.IconComboBox.SelectedItem)
                .DisposeWith(disposable);

            ComparisonComboBox.ItemsSource = ViewModel.Comparisons;
            // The converters map the enum to its wrapper item in Comparisons and back. Any
            // selection that is not a ComparisonViewModel, such as a null SelectedItem, writes
            // GoalComparison.MoreThan.
            this.Bind(
                ViewModel,
                vm => vm.Comparison,
                view => view.ComparisonComboBox.SelectedItem,
                comparison => ViewModel.Comparisons.FirstOrDefault(vm => vm.Comparison == comparison),
                viewItem => (viewItem as EditGoalViewModel.ComparisonViewModel)?.Comparison ?? GoalComparison.MoreThan)
                .DisposeWith(disposable);

            RecurrenceComboBox.IsEnabled = !ViewModel.IsEdit;
            RecurrenceComboBox.ItemsSource = ViewModel.Recurrences;
            // This works like the comparison binding, but an unmatched selection falls back to
            // GoalRecurrence.Daily.
            this.Bind(
                ViewModel,
                vm => vm.Recurrence,
                view => view.RecurrenceComboBox.SelectedItem,
                recurrence => ViewModel.Recurrences.FirstOrDefault(vm => vm.Recurrence == recurrence),
                viewItem => (viewItem as EditGoalViewModel.RecurrenceViewModel)?.Recurrence ?? GoalRecurrence.Daily)
                .DisposeWith(disposable);

            // Enter anywhere in the panel is marked handled and runs SaveGoal, so pressing Enter
            // in a child control that does not handle it saves the goal.
            RootPanel.Events().KeyDown
                .Where(args => args.Key == Key.Enter)
                .DoHandleEvent()
                .SelectUnit()
                .InvokeCommand(ViewModel.SaveGoal)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.SaveGoal, v => v.SaveGoalButton)
                .DisposeWith(disposable);

            // The end date can be edited only while NoEndDate is false. Checking the box disables
            // the picker.
            ViewModel.WhenAnyValue(vm => vm.NoEndDate)
                .Select(CommonFunctions.Invert)
                .BindTo(this, view => view.EndDatePicker.IsEnabled)
                .DisposeWith(disposable);

            // Enter toggles the check box, just as Space does.
            NoEndDateCheckBox.Events().KeyDown
                .Where(args => args.Key == Key.Enter)
                .Subscribe(toggleNoEndDateCheckbox)
                .DisposeWith(disposable);

            EndDatePicker.Events().PreviewKeyDown
                .Subscribe(handleDatePickerKeyboardEvents)
                .DisposeWith(disposable);

            ClickedAway
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            EditGoalRestrictionTextBlock.Visibility = ViewModel.IsEdit.CollapseIfFalse();

            NameTextBox.FocusDispatched();
        }

        /// <summary>
        /// Enter opens the calendar. Escape closes it and is marked handled, so it is not routed
        /// any further.
        /// </summary>
        private void handleDatePickerKeyboardEvents(KeyEventArgs args)
        {
            if (args.Key == Key.Enter)
            {
                EndDatePicker.IsDropDownOpen = true;
            }

            if (args.Key == Key.Escape)
            {
                EndDatePicker.IsDropDownOpen = false;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Releasing the left mouse button on the picker opens its calendar.
        /// </summary>
        private void datePickerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EndDatePicker.IsDropDownOpen = true;
        }

        /// <summary>
        /// true becomes false and false becomes true. An indeterminate (null) state stays null.
        /// </summary>
        private void toggleNoEndDateCheckbox(KeyEventArgs _) => NoEndDateCheckBox.IsChecked = NoEndDateCheckBox.IsChecked == null
            ? null
            : !NoEndDateCheckBox.IsChecked;
    }
}
