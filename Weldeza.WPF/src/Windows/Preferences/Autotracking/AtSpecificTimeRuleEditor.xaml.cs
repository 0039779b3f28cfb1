/*
 * Edits a rule that fires at a set time of day. When the view activates, it syncs the time and
 * duration text boxes with the view model in both directions, trims edits and shows validation
 * errors. It fills the weekday selector from the stored rule and then passes each selection to the
 * view model. A "create stopped" switch holds the inverse of IsRunning and hides the duration
 * label while it is on.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking
{
    public partial class AtSpecificTimeRuleEditor : RuleEditorBase<AtSpecificTimeRuleViewModel>
    {
        public AtSpecificTimeRuleEditor()
        {
            InitializeComponent();

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // Each change to TimeOfDay rewrites the box, and that raises TextChanged, so the
            // trimmed text is pushed back into TimeOfDay.
            ViewModel.WhenAnyValue(vm => vm.TimeOfDay)
                .Subscribe(timeOfDay => timeOfDayTextBox.Text = timeOfDay)
                .DisposeWith(disposable);

            timeOfDayTextBox.Events()
                .TextChanged
                .SelectValue(() => timeOfDayTextBox.Text.Trim())
                .BindTo(ViewModel.TimeOfDay, disposable);

            this.BindValidationError(ViewModel, vm => vm.TimeOfDay.Validation, view => view.timeOfDayTextBox)
                .DisposeWith(disposable);

            ViewModel.WhenAnyValue(vm => vm.Duration)
                .Subscribe(duration => durationTextBox.Text = duration)
                .DisposeWith(disposable);

            durationTextBox.Events()
                .TextChanged
                .SelectValue(() => durationTextBox.Text.Trim())
                .BindTo(ViewModel.Duration, disposable);

            this.OneWayBind(ViewModel, vm => vm.BeginningOfWeek, view => view.daysOfWeekSelector.BeginningOfWeek)
                .DisposeWith(disposable);

            // The selector is seeded before it is observed, and WhenAnyValue emits at once, so
            // WeekDays receives the stored selection on activation.
            daysOfWeekSelector.Selection = ViewModel.Rule.WeekDays;
            this.WhenAnyValue(view => view.daysOfWeekSelector.Selection)
                .Subscribe(ViewModel.WeekDays.Accept)
                .DisposeWith(disposable);

            // The switch shows the inverse of IsRunning. For example, IsRunning true leaves the
            // switch off, and turning the switch on sets IsRunning to false.
            createStoppedSwitch.IsOn = !ViewModel.IsRunning;
            createStoppedSwitch.ToggleStateChanged()
                .Subscribe(isOn => ViewModel.IsRunning = !isOn)
                .DisposeWith(disposable);

            // Only the duration label is collapsed here. The duration box and its validation
            // binding stay in place.
            this.WhenAnyValue(view => view.createStoppedSwitch.IsOn)
                .Subscribe(isOn => durationTextBlock.Visibility = isOn ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                .DisposeWith(disposable);

            this.BindValidationError(ViewModel, vm => vm.Duration.Validation, view => view.durationTextBox)
                .DisposeWith(disposable);
        }
    }
}
