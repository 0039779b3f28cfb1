/*
 * Binds the automatic-tracking preferences page to its view model each time the control is
 * activated, and ties every subscription to the activation's disposable so it ends on
 * deactivation. Toggles bind two-way, the delay combo box maps between TimeSpan values and its
 * item view models, and enabled states follow the view model one way. Add and Edit results open a
 * child window over the hosting window.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking
{
    public partial class AutotrackingPreferencesView : ReactiveUserControl<AutotrackingPreferencesViewModel>
    {
        /// <summary>
        /// Preferences page for switching automatic tracking on or off, its delay and its list of
        /// rules.
        /// </summary>
        public AutotrackingPreferencesView()
        {
            InitializeComponent();

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            this.Bind(ViewModel, vm => vm.IsEnabled, view => view.enableAutotracker.IsOn)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.IsStopOnNoRuleMatchEnabled, view => view.stopOnNoRuleMatchToggleButton.IsOn)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.IsDelayDurationEnabled, view => view.enableDelayToggleButton.IsOn)
                .DisposeWith(disposable);

            // Items are set before the binding below so that the item it looks up for the current
            // duration is one the combo box holds.
            delayDurationComboBox.ItemsSource = ViewModel.AvailableDelayDurationsViewModels;
            delayDurationComboBox.DisplayMemberPath = nameof(AutotrackingPreferencesViewModel.DelayDurationViewModel.Text);
            // A DelayDuration that matches no item gives null, so nothing is selected; a null or
            // foreign selected item is stored back as TimeSpan.Zero.
            this.Bind(ViewModel,
                    vm => vm.DelayDuration,
                    view => view.delayDurationComboBox.SelectedItem,
                    duration => ViewModel.AvailableDelayDurationsViewModels.FirstOrDefault(item => item.DelayDuration == duration),
                    item => (item as AutotrackingPreferencesViewModel.DelayDurationViewModel)?.DelayDuration ?? TimeSpan.Zero)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.IsDelayDurationEnabled, view => view.delayDurationComboBox.IsEnabled)
                .DisposeWith(disposable);
            // WPF passes IsEnabled down to child controls, so switching autotracking off disables
            // every setting inside this layout.
            this.OneWayBind(ViewModel, vm => vm.IsEnabled, view => view.autotrackingSettingsLayout.IsEnabled)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.RulesViewModels, view => view.rulesList.ItemsSource)
                .DisposeWith(disposable);

            // Each click sends a new empty input, so the Add command starts from a blank rule each
            // time.
            addRuleButton.Events().Click
                .SelectValue(new AutotrackingRuleEditorViewModelInput())
                .InvokeCommand(ViewModel.Add)
                .DisposeWith(disposable);

            // Adding a rule and editing one open the rule editor over the preferences window.
            Observable.Merge(ViewModel.Add, ViewModel.Edit)
                .ObserveOnMainThread()
                .Subscribe(editor => Window.GetWindow(this).OpenChildWindow(editor))
                .DisposeWith(disposable);
        }
    }
}
