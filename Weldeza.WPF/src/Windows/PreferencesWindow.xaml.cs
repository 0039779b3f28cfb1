/*
 * Wires the preferences view model to this window's controls each time the view is activated.
 * OnActivated restores the selected tab and window placement, binds the view model's dialogs and
 * the save and cancel buttons, and subscribes to UserSignedIn. Each sign-in value runs
 * setupPreferences. That method always binds the general, proxy, autotracker and updates sections,
 * but binds reminders, calendar, shortcuts, pomodoro and account only for a signed-in user;
 * otherwise it collapses those tabs. Every binding and subscription is added to the
 * CompositeDisposable passed down from OnActivated, so they all end together. Saving confirms any
 * pomodoro stop, saves, reports analytics and closes only when validation passes; closing records
 * the window placement for the next activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using ModernWpf;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Models;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.WPF.ChangeLogs;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;
using Threading = System.Threading.Tasks;

namespace Weldeza.WPF.Windows
{
    public partial class PreferencesWindow : DisposableSubscriptionWindow<PreferencesWindowViewModel>, ICanAttachDialog
    {
        /// <summary>
        /// Only builds the controls declared in XAML; no binding happens here, because every setup
        /// method reads ViewModel and runs from OnActivated.
        /// </summary>
        public PreferencesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets a fresh CompositeDisposable d for this activation, and each binding made here or in
        /// the setup methods is added to it. The tab index is read from the view model once, so
        /// later tab changes are not written back to SelectedTabIndex.
        /// </summary>
        protected override void OnActivated(CompositeDisposable d)
        {
            TabControl.SelectedIndex = ViewModel.SelectedTabIndex;
            
            // Which sections get bound depends on the sign-in state, so setupPreferences runs for
            // each value UserSignedIn emits, using the same d.
            ViewModel.UserSignedIn
                .Subscribe(signedIn => setupPreferences(signedIn, d))
                .DisposeWith(d);

            // Each dialog exposed by the view model is bound to this window through BindToView,
            // and the binding lasts as long as d.
            ViewModel.LogoutConfirmationDialog
                .BindToView(this)
                .DisposeWith(d);

            ViewModel.CloseAccountDialog
                .BindToView(this)
                .DisposeWith(d);

            ViewModel.DeleteTimelineDataDialog
                .BindToView(this)
                .DisposeWith(d);

            ViewModel.TimelineDataDeletionResultDialog
                .BindToView(this)
                .DisposeWith(d);

            // Cancel closes without saving; nothing from the controls is written through Save on
            // this path.
            cancelButton.Events().Click
                .Subscribe(_ => Close())
                .DisposeWith(d);

            // The click goes to savePreferences, which decides whether the window closes after
            // saving based on validation.
            saveButton.Events().Click
                .Subscribe(savePreferences)
                .DisposeWith(d);

            // The view model asks for a control to be focused or a section to be shown; both
            // handlers only act on the cases they map.
            ViewModel.FocusOnProperty
                .Subscribe(focusOnProperty)
                .DisposeWith(d);

            ViewModel.ScrollToSection
                .Subscribe(scrollToSection)
                .DisposeWith(d);

            // Restores the placement that saveWindowState stored on the previous close; the
            // Closing subscription below writes it back, so the two form a round trip through
            // PreferencesWindowState.
            this.ApplyStateSettings(ViewModel.PreferencesWindowState.CurrentValue);
            this.Events().Closing
                .Subscribe(_ => saveWindowState())
                .DisposeWith(d);

            ViewModel.PomodoroStopConfirmationDialog
                .BindToView(this)
                .DisposeWith(d);
        }

        /// <summary>
        /// Sections that need no account are bound in every case and the rest only when signedIn is
        /// true. For false, those tabs are collapsed instead, leaving their controls unbound.
        /// </summary>
        private void setupPreferences(bool signedIn, CompositeDisposable d)
        {
            setupGeneralSettings(signedIn, d);

            setupProxySettings(d);

            setupAutotrackerSettings(d);

            setupUpdatesSettings(d);

            if (signedIn)
            {
                setupRemindersSettings(d);

                setupCalendarSettings(d);

                setupShortcutsSettings(d);

                setupPomodoroSettings(d);

                setupAccountSettings(d);
            }
            else
            {
                hideTabsForUnsignedUser();
            }
        }

        /// <summary>
        /// Collapses six tabs, Autotracker among them, although setupAutotrackerSettings has
        /// already handed that tab's control its view model.
        /// </summary>
        private void hideTabsForUnsignedUser()
        {
            ShortcutsTabItem.Visibility = Visibility.Collapsed;
            ReminderTabItem.Visibility = Visibility.Collapsed;
            PomodoroTabItem.Visibility = Visibility.Collapsed;
            CalendarAndTimelineTabItem.Visibility = Visibility.Collapsed;
            AutotrackerTabItem.Visibility = Visibility.Collapsed;
            AccountTabItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// UI mode, display style, launch-on-startup and keep-on-top are bound before the
        /// signed-out check, so they exist for every user.
        /// </summary>
        private void setupGeneralSettings(bool signedIn, CompositeDisposable d)
        {
            setupUiMode(d);
            setupTimeEntryDisplayMode(d);

            this.Bind(ViewModel, vm => vm.RunAppOnStartup, view => view.launchOnStartupSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.KeepWindowOnTop, view => view.keepWindowOnTopSwitch.IsOn)
                .DisposeWith(d);

            defaultProjectComboBox.ViewModel = ViewModel.ProjectComboBoxViewModel;

            // For a signed-out user the account-dependent panels are collapsed and the method
            // returns, so none of the bindings below this point are created.
            if (!signedIn)
            {
                KeepWindowOnTopPanel.Visibility = Visibility.Collapsed;
                DefaultProjectPanel.Visibility = Visibility.Collapsed;
                StopTimerOnShutdownPanel.Visibility = Visibility.Collapsed;
                ShowSummaryTotalPanel.Visibility = Visibility.Collapsed;
                ShowGoalsPanel.Visibility = Visibility.Collapsed;
                TimeEditingSettingsPanel.Visibility = Visibility.Collapsed;
                TimeEntriesDisplayStylePanel.Visibility = Visibility.Collapsed;
                return;
            }

            defaultProjectComboBox.PlaceholderText = Weldeza.Shared.Resources.NoProjectSelected;

            this.Bind(ViewModel, vm => vm.StopEntryOnShutdownEnabled, view => view.stopEntryOnShutdownSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsSummaryTotalViewVisible, view => view.showSummaryTotalSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsGoalsViewVisible, view => view.showGoalsSwitch.IsOn)
                .DisposeWith(d);

            // Each value of ModifyOnStartTimeChange checks its radio button; MapRadioButtons below
            // carries the user's choice the other way.
            ViewModel
                .WhenAnyValue(vm => vm.ModifyOnStartTimeChange)
                .Subscribe(modifyOnStartTimeChange =>
                    getRadioButtonForSelectedModifyOnStartTimeSetting(modifyOnStartTimeChange)
                        .IsChecked = true)
                .DisposeWith(d);
            
            // Same pattern for the input mode: the view model value checks a radio button, and the
            // mapping further down writes the chosen mode back.
            ViewModel.WhenAnyValue(vm => vm.TimeEntryStartStopInputMode)
                .Subscribe(timeEntryStartStopInputMode => 
                    getRadioButtonForSelectedTimeEntryStartStopInputModeSetting(timeEntryStartStopInputMode)
                    .IsChecked = true)
                .DisposeWith(d);

            // Pairs each radio button with the enum value it stands for, and the chosen value is
            // bound into the view model property.
            this.MapRadioButtons((modifyDurationRadioButton, ModifyOnStartTimeChange.Duration),
                        (modifyStopTimeRadioButton, ModifyOnStartTimeChange.StopTime))
                .BindTo(ViewModel, vm => vm.ModifyOnStartTimeChange)
                .DisposeWith(d);
            
            this.MapRadioButtons((manualInputModeRadioButton, TimeEntryStartStopInputMode.Manual),
                        (timerInputModeRadioButton, TimeEntryStartStopInputMode.Timer))
                .BindTo(ViewModel, vm => vm.TimeEntryStartStopInputMode)
                .DisposeWith(d);
        }

        /// <summary>
        /// Binds the three global hot keys with their validation, the start-shortcut mode, the
        /// three shortcut switches and the desktop shortcut buttons; runs only for a signed-in
        /// user.
        /// </summary>
        private void setupShortcutsSettings(CompositeDisposable d)
        {
            // The descriptions are assigned as FormattedText from shared resources rather than set
            // in XAML.
            AllowProjectShortcutDescription.FormattedText = Weldeza.Shared.Resources.AllowProjectShortcut;
            AllowTagsShortcutDescription.FormattedText = Weldeza.Shared.Resources.AllowTagsShortcut;
            AllowSharingShortcutDescription.FormattedText = Weldeza.Shared.Resources.AllowSharingShortcut;

            this.Bind(ViewModel, vm => vm.ShowHideGlobalHotKey, view => view.showHideGlobalHotKeyBox.HotKey)
                .DisposeWith(d);
            // Validation errors for each hot key are shown on that box's inner HotKeyTextBox
            // rather than on the hot-key control itself.
            this.BindValidationError(ViewModel, vm => vm.ShowHideGlobalHotKeyValidation,
                view => view.showHideGlobalHotKeyBox.HotKeyTextBox)
                .DisposeWith(d);
            
            this.Bind(ViewModel, vm => vm.StopContinueGlobalHotKey, view => view.stopContinueGlobalHotKeyBox.HotKey)
                .DisposeWith(d);
            this.BindValidationError(ViewModel, vm => vm.StopContinueGlobalHotKeyValidation,
                view => view.stopContinueGlobalHotKeyBox.HotKeyTextBox)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.StopStartGlobalHotKey, view => view.stopStartGlobalHotKeyBox.HotKey)
                .DisposeWith(d);
            this.BindValidationError(ViewModel, vm => vm.StopStartGlobalHotKeyValidation,
                view => view.stopStartGlobalHotKeyBox.HotKeyTextBox)
                .DisposeWith(d);

            // ItemsSource is set before the binding so the forward lookup can find the matching
            // wrapper. Forward, a mode maps to the first wrapper with that mode, or null if none
            // matches; back, a null or foreign selection becomes default(StartShortcutMode).
            startShortcutModeComboBox.ItemsSource = ViewModel.AvailableStartShortcutModeViewModels;
            this.Bind(ViewModel,
                vm => vm.StartShortcutMode,
                view => view.startShortcutModeComboBox.SelectedItem,
                mode => ViewModel.AvailableStartShortcutModeViewModels.FirstOrDefault(x => x.StartShortcutMode == mode),
                viewItem => (viewItem as PreferencesWindowViewModel.StartShortcutModeViewModel)?.StartShortcutMode ?? default(StartShortcutMode))
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ProjectShortcutEnabled, view => view.projectShortcutEnabledSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.TagsShortcutEnabled, view => view.tagsShortcutEnabledSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SharingShortcutEnabled, view => view.sharingShortcutEnabledSwitch.IsOn)
                .DisposeWith(d);

            // SelectValue turns every click into a fixed DesktopShortcutType, which InvokeCommand
            // passes as the command parameter; the three buttons share one command and differ only
            // in that value.
            createEmptyDesktopShortcut.Events().Click
                .SelectValue(DesktopShortcutType.EmptyTimeEntry)
                .InvokeCommand(ViewModel.CreateDesktopShortcut)
                .DisposeWith(d);

            createContinueDesktopShortcut.Events().Click
                .SelectValue(DesktopShortcutType.ContinueLatestTimeEntry)
                .InvokeCommand(ViewModel.CreateDesktopShortcut)
                .DisposeWith(d);

            createStopDesktopShortcut.Events().Click
                .SelectValue(DesktopShortcutType.StopTimeEntry)
                .InvokeCommand(ViewModel.CreateDesktopShortcut)
                .DisposeWith(d);
        }

        /// <summary>
        /// Only hands the autotracking view model to the nested control; d is not used.
        /// </summary>
        private void setupAutotrackerSettings(CompositeDisposable d)
        {
            autotrackerPreferences.ViewModel = ViewModel.AutotrackingViewModel;
        }

        /// <summary>
        /// Binds timeline recording, sync, grouping, snapping, external calendar entry points and
        /// suggestions; runs only for a signed-in user.
        /// </summary>
        private void setupCalendarSettings(CompositeDisposable d)
        {
            deleteAllTimelineDataDescription.FormattedText = Weldeza.Shared.Resources.DeleteAllTimelineDataDescription;

            // RecordActivity is used in both directions: its values set the switch, and the
            // switch's IsOn changes are pushed back into it by the next statement.
            ViewModel.RecordActivity
                .Subscribe(recordActivity => RecordTimelineActivitySwitch.IsOn = recordActivity)
                .DisposeWith(d);
            this.ObservePropertyValue(view => view.RecordTimelineActivitySwitch.IsOn)
                .Subscribe(ViewModel.RecordActivity)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SyncActivityTimelineEvents, view => view.SyncTimelineActivitySwitch.IsOn)
                .DisposeWith(d);

            // Anything other than Fixed checks the dynamic button; see
            // getRadioButtonForSelectedTimelineGroupingMethod.
            ViewModel.WhenAnyValue(vm => vm.ActivityTimelineGroupingMethod)
                .Subscribe(activityTimelineGroupingMethod =>
                    getRadioButtonForSelectedTimelineGroupingMethod(activityTimelineGroupingMethod).IsChecked = true)
                .DisposeWith(d);

            this.MapRadioButtons(
                (DynamicGroupingRadioButton, ActivityTimelineGroupingMethod.Dynamic),
                (FixedGroupingRadioButton, ActivityTimelineGroupingMethod.Fixed))
                .BindTo(ViewModel, vm => vm.ActivityTimelineGroupingMethod)
                .DisposeWith(d);

            // Same lookup pattern as the other combo boxes: an interval with no matching wrapper
            // leaves the box without a selection, and an empty selection writes
            // default(ActivityTimelineGroupingInterval) back.
            TimelineGroupingComboBox.ItemsSource = ViewModel.AvailableActivityTimelineGroupingIntervalViewModels;
            this.Bind(ViewModel,
                vm => vm.ActivityTimelineGroupingInterval,
                view => view.TimelineGroupingComboBox.SelectedItem,
                interval => ViewModel.AvailableActivityTimelineGroupingIntervalViewModels.FirstOrDefault(x => x.Interval == interval),
                viewItem => (viewItem as PreferencesWindowViewModel.ActivityTimelineGroupingIntervalViewModel)?.Interval ?? default(ActivityTimelineGroupingInterval))
                .DisposeWith(d);

            
            // Both snap combo boxes share AvailableSnapTimeViewModels and differ only in the
            // target property, SnapInitialLocation here and SnapDuration below.
            SnapInitialLocationToComboBox.ItemsSource = ViewModel.AvailableSnapTimeViewModels;
            this.Bind(ViewModel,
                vm => vm.SnapInitialLocation,
                view => view.SnapInitialLocationToComboBox.SelectedItem,
                snapTime => ViewModel.AvailableSnapTimeViewModels.FirstOrDefault(svm => svm.SnapTime == snapTime),
                viewItem => (viewItem as CalendarViewModel.SnapTimeViewModel)?.SnapTime ?? default(SnapTime))
                .DisposeWith(d);
            
            SnapDurationToComboBox.ItemsSource = ViewModel.AvailableSnapTimeViewModels;
            this.Bind(ViewModel,
                vm => vm.SnapDuration,
                view => view.SnapDurationToComboBox.SelectedItem,
                snapTime => ViewModel.AvailableSnapTimeViewModels.FirstOrDefault(svm => svm.SnapTime == snapTime),
                viewItem => (viewItem as CalendarViewModel.SnapTimeViewModel)?.SnapTime ?? default(SnapTime)
                ).DisposeWith(d);

            // Both calendar buttons run the same OpenExternalCalendarSettings command; which one
            // is shown depends on HasExternalCalendarConnections below.
            this.BindCommand(ViewModel,
                    viewModel => viewModel.OpenExternalCalendarSettings,
                    view => view.ConnectExternalCalendars)
                .DisposeWith(d);

            // CollapseIfTrue here and CollapseIfFalse below are applied to the same stream, so the
            // connect button and the settings button are shown for opposite values;
            // scrollToSection picks whichever is visible.
            ViewModel.HasExternalCalendarConnections
                .Select(VisibilityConverterExtensions.CollapseIfTrue)
                .BindTo(this, view => view.ConnectExternalCalendars.Visibility)
                .DisposeWith(d);

            ViewModel.HasExternalCalendarConnections
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.ExternalCalendarSettings.Visibility)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    viewModel => viewModel.OpenExternalCalendarSettings,
                    view => view.ExternalCalendarSettings)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.TimeEntrySuggestionsEnabled, view => view.TimeEntrySuggestionsSwitch.IsOn)
                .DisposeWith(d);
        }

        /// <summary>
        /// Any value other than Fixed, including one outside the two named cases, selects
        /// DynamicGroupingRadioButton.
        /// </summary>
        private RadioButton getRadioButtonForSelectedTimelineGroupingMethod(ActivityTimelineGroupingMethod method) =>
            method switch
            {
                ActivityTimelineGroupingMethod.Fixed => FixedGroupingRadioButton,
                ActivityTimelineGroupingMethod.Dynamic => DynamicGroupingRadioButton,
                _ => DynamicGroupingRadioButton
            };

        /// <summary>
        /// Binds the account header, name, email and account commands, and closes the window after
        /// sign-out or a successful account closure.
        /// </summary>
        private void setupAccountSettings(CompositeDisposable d)
        {
            // The header shows the email in parentheses; a null email gives "()" because
            // interpolation renders null as empty text.
            this.WhenAnyValue(x => x.ViewModel.UserEmail)
                .Subscribe(userEmail =>
                {
                    AccountTabHeader.AdditionalText = $"({userEmail})";
                })
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.UserFullName, view => view.UserFullName.Text)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.UserEmail, view => view.AccountEmail.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenExternalAccountSettings, view => view.myAccountButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CloseAccount, view => view.closeAccountHyperlinkButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.DeleteAllTimelineData, view => view.deleteAllTimelineDataButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.SignOut, view => view.signOutButton)
                .DisposeWith(d);

            // Any SignOut result closes the window. CloseAccount closes it only when its result
            // passes IsTrue, so a false result leaves the window open.
            ViewModel.SignOut
                .Subscribe(_ => Close())
                .DisposeWith(d);

            ViewModel.CloseAccount
                .Where(CommonFunctions.IsTrue)
                .Subscribe(_ => Close())
                .DisposeWith(d);
        }

        /// <summary>
        /// Binds proxy method, host, port, credentials and SSL option; runs for every user.
        /// </summary>
        private void setupProxySettings(CompositeDisposable d)
        {
            // The radio for the current ProxyMethod is checked once before the mapping is set up;
            // any value other than None or SystemProxy checks the custom button.
            getRadioButtonForSelectedProxyMethod(ViewModel.ProxyMethod).IsChecked = true;

            this.MapRadioButtons((useNoProxyRadioButton, ProxyMethod.None),
                        (useSystemProxyRadioButton, ProxyMethod.SystemProxy),
                        (useCustomProxyRadioButton, ProxyMethod.CustomProxy))
                .BindTo(ViewModel, vm => vm.ProxyMethod)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ProxyHost, view => view.proxyHostTextBox.Text)
                .DisposeWith(d);

            // Port text goes through int.TryParse: "8080" gives 8080, while "" or "80a" gives 0.
            this.Bind(ViewModel,
                    vm => vm.ProxyPort,
                    view => view.proxyPortTextBox.Text,
                    port => port.ToString(),
                    portText => int.TryParse(portText, out var port) ? port : 0)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ProxyUserName, view => view.proxyUsernameTextBox.Text)
                .DisposeWith(d);

            // PasswordBox.Password is not a dependency property and cannot be bound, so the value
            // is copied in once and each PasswordChanged event copies the box's content back.
            proxyPasswordBox.Password = ViewModel.ProxyPassword;

            proxyPasswordBox.Events().PasswordChanged
                .Select(_ => proxyPasswordBox.Password)
                .Subscribe(password => ViewModel.ProxyPassword = password)
                .DisposeWith(d);

            // The validation binding is wrapped in a factory so it is not created here; the
            // factory is handed to ActivateOnlyWhen together with the host box's IsEnabled stream.
            Func<IDisposable>? proxyHostValidationErrorBinding(CompositeDisposable c) => () =>
                this.BindValidationError(ViewModel, vm => vm.ProxyHostValidation,
                    view => view.proxyHostTextBox)
                .DisposeWith(c);

            this.Bind(ViewModel, vm => vm.IgnoreSSL, view => view.ignoreSSL.IsOn)
                .DisposeWith(d);

            proxyHostValidationErrorBinding(d)
                .ActivateOnlyWhen(this.WhenAnyValue(view => view.proxyHostTextBox.IsEnabled))
                .DisposeWith(d);

            ignoreSslVerificationWarning.FormattedText = Weldeza.Shared.Resources.IgnoreSslVerificationWarning;
        }

        /// <summary>
        /// Any value other than None or SystemProxy selects useCustomProxyRadioButton.
        /// </summary>
        private RadioButton getRadioButtonForSelectedProxyMethod(ProxyMethod method) =>
            method switch
            {
                ProxyMethod.None => useNoProxyRadioButton,
                ProxyMethod.SystemProxy => useSystemProxyRadioButton,
                _ => useCustomProxyRadioButton
            };

        /// <summary>
        /// Binds the pomodoro switches, intervals with validation and focus sound; runs only for a
        /// signed-in user.
        /// </summary>
        private void setupPomodoroSettings(CompositeDisposable d)
        {
            this.Bind(ViewModel,
                vm => vm.PomodoroEnabled,
                view => view.pomodoroEnabledToggleSwitch.IsOn)
                .DisposeWith(d);

            // Intervals are nullable, and null shows as an empty box. Typed text goes back through
            // AsIntOrDefault, and the LostFocus handler below commits the text again through
            // updatePomodoroFocusInterval.
            this.Bind(ViewModel,
                vm => vm.PomodoroFocusInterval,
                view => view.pomodoroFocusIntervalTextBox.Text,
                interval => (interval?.ToString()) ?? "",
                intervalText => intervalText.AsIntOrDefault())
                .DisposeWith(d);
            pomodoroFocusIntervalTextBox.Events().LostFocus
                .Select(_ => pomodoroFocusIntervalTextBox.Text)
                .Subscribe(updatePomodoroFocusInterval)
                .DisposeWith(d);
            this.BindValidationError(ViewModel, vm => vm.PomodoroBreakIntervalValidation,
                view => view.pomodoroBreakIntervalTextBox)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.PomodoroBreakInterval,
                view => view.pomodoroBreakIntervalTextBox.Text,
                interval => (interval?.ToString()) ?? "",
                intervalText => intervalText.AsIntOrDefault())
                .DisposeWith(d);
            pomodoroBreakIntervalTextBox.Events().LostFocus
                .Select(_ => pomodoroBreakIntervalTextBox.Text)
                .Subscribe(updatePomodoroBreakInterval)
                .DisposeWith(d);
            this.BindValidationError(ViewModel, vm => vm.PomodoroFocusIntervalValidation,
                view => view.pomodoroFocusIntervalTextBox)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.PomodoroCountdownTimerEnabled,
                view => view.pomodoroCountdownTimerToggleSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.TrackBreaksAsTimeEntries,
                view => view.trackBreaksAsTimeEntriesToggleSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.PomodoroAutoStartFocusSessions,
                view => view.autostartFocusSessionToggleSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.PomodoroAutoStartBreaks,
                view => view.autostartBreakSessionToggleSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.ShowPomodoroNotifications,
                view => view.showPomodoroNotificationsToggleSwitch.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.PomodoroSoundsEnabled,
                view => view.enablePomodoroSoundsToggleSwitch.IsOn)
                .DisposeWith(d);

            focusSoundComboBox.ItemsSource = ViewModel.AvailablePomodoroSounds;
            this.Bind(ViewModel,
                vm => vm.PomodoroFocusSoundName,
                view => view.focusSoundComboBox.SelectedItem)
                .DisposeWith(d);

            // The focus sound label and combo box follow the sounds switch on the view side alone,
            // without going through the view model.
            this.WhenAnyValue(view => view.enablePomodoroSoundsToggleSwitch.IsOn)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.focusSoundTextBlock.Visibility)
                .DisposeWith(d);

            this.WhenAnyValue(view => view.enablePomodoroSoundsToggleSwitch.IsOn)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.focusSoundComboBox.Visibility)
                .DisposeWith(d);
        }

        /// <summary>
        /// Runs on LostFocus and passes 5 as the second argument of AsIntOr, where the two-way
        /// binding above uses AsIntOrDefault.
        /// </summary>
        private void updatePomodoroFocusInterval(string text)
        {
            ViewModel.PomodoroFocusInterval = text.AsIntOr(5);
        }

        /// <summary>
        /// Same as the focus interval, with 1 passed to AsIntOr.
        /// </summary>
        private void updatePomodoroBreakInterval(string text)
        {
            ViewModel.PomodoroBreakInterval = text.AsIntOr(1);
        }

        /// <summary>
        /// Binds the reminder interval, days and time window with validation, plus idle detection;
        /// runs only for a signed-in user.
        /// </summary>
        private void setupRemindersSettings(CompositeDisposable d)
        {
            // Text that int.TryParse rejects, such as "" or "ten", becomes 1; the idle interval
            // below follows the same rule.
            this.Bind(ViewModel,
                vm => vm.ReminderInterval,
                view => view.remindToTrackIntervalTextBox.Text,
                interval => interval.ToString(),
                intervalText => int.TryParse(intervalText, out var interval) ? interval : 1)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.ReminderEnabled,
                view => view.remindToTrackCheckBox.IsOn)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.BeginningOfWeek,
                view => view.daysOfWeekSelector.BeginningOfWeek)
                .DisposeWith(d);

            // The trimmed text is written back into the box before the view model gets it, so "
            // 9:00 " becomes "9:00" in both places. FormattedReminderFrom below then replaces the
            // box text with the view model's formatting.
            reminderStartTimeTextBox.Events().LostFocus
                .Select(_ => reminderStartTimeTextBox.Text.Trim())
                .Do(text => reminderStartTimeTextBox.Text = text)
                .Subscribe(text => ViewModel.ReminderFrom = text)
                .DisposeWith(d);

            // ObserveOnMainThread moves the update to the UI thread, since WPF controls may only
            // be changed there.
            ViewModel.WhenAnyValue(vm => vm.FormattedReminderFrom)
                .ObserveOnMainThread()
                .Subscribe(from => reminderStartTimeTextBox.Text = from)
                .DisposeWith(d);

            // Same trim, write-back and formatted echo as the start time, for ReminderTo.
            reminderEndTimeTextBox.Events().LostFocus
                .Select(_ => reminderEndTimeTextBox.Text.Trim())
                .Do(text => reminderEndTimeTextBox.Text = text)
                .Subscribe(text => ViewModel.ReminderTo = text)
                .DisposeWith(d);

            ViewModel.WhenAnyValue(vm => vm.FormattedReminderTo)
                .ObserveOnMainThread()
                .Subscribe(to => reminderEndTimeTextBox.Text = to)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ReminderDays, view => view.daysOfWeekSelector.Selection)
                .DisposeWith(d);

            // Factories delay the validation bindings so that ActivateOnlyWhen can create them.
            Func<IDisposable>? reminderStartTimeValidationErrorBinding(CompositeDisposable c) => () =>
                this.BindValidationError(ViewModel, vm => vm.ReminderFromTimeValidation,
                        view => view.reminderStartTimeTextBox)
                    .DisposeWith(c);

            Func<IDisposable>? reminderEndTimeValidationErrorBinding(CompositeDisposable c) => () =>
                this.BindValidationError(ViewModel, vm => vm.ReminderToTimeValidation,
                        view => view.reminderEndTimeTextBox)
                    .DisposeWith(c);

            // Both time validations are given the reminder switch's IsOn stream, so their
            // activation follows that switch.
            reminderStartTimeValidationErrorBinding(d)
                .ActivateOnlyWhen(this.WhenAnyValue(view => view.remindToTrackCheckBox.IsOn))
                .DisposeWith(d);

            reminderEndTimeValidationErrorBinding(d)
                .ActivateOnlyWhen(this.WhenAnyValue(view => view.remindToTrackCheckBox.IsOn))
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.IdleNotificationInterval,
                view => view.idleDetectionDurationTextBox.Text,
                interval => interval.ToString(),
                intervalText => int.TryParse(intervalText, out var interval) ? interval : 1)
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.IdleDetectionEnabled,
                view => view.idleDetectionCheckBox.IsOn)
                .DisposeWith(d);
        }

        /// <summary>
        /// Any value other than Duration selects modifyStopTimeRadioButton.
        /// </summary>
        private RadioButton getRadioButtonForSelectedModifyOnStartTimeSetting(ModifyOnStartTimeChange modifyOnChange)
        {
            if (modifyOnChange == ModifyOnStartTimeChange.Duration)
                return modifyDurationRadioButton;
            return modifyStopTimeRadioButton;
        }

        /// <summary>
        /// Any value other than Timer selects manualInputModeRadioButton.
        /// </summary>
        private RadioButton getRadioButtonForSelectedTimeEntryStartStopInputModeSetting(TimeEntryStartStopInputMode startStopInputMode)
        {
            if (startStopInputMode == TimeEntryStartStopInputMode.Timer)
                return timerInputModeRadioButton;
            return manualInputModeRadioButton;
        }

        /// <summary>
        /// Forward, a UiMode maps to its wrapper in AvailableUiModeViewModels; back, an
        /// unrecognised selection becomes default(UiMode).
        /// </summary>
        private void setupUiMode(CompositeDisposable d)
        {
            lightDarkModeComboBox.ItemsSource = ViewModel.AvailableUiModeViewModels;
            this.Bind(ViewModel,
                vm => vm.UiMode,
                view => view.lightDarkModeComboBox.SelectedItem,
                uiMode => ViewModel.AvailableUiModeViewModels.FirstOrDefault(x => x.UiMode == uiMode),
                viewItem => (viewItem as PreferencesWindowViewModel.UiModeViewModel)?.UiMode ?? default(UiMode))
                .DisposeWith(d);
        }

        /// <summary>
        /// Same lookup pattern as setupUiMode, for the time entry display mode.
        /// </summary>
        private void setupTimeEntryDisplayMode(CompositeDisposable d)
        {
            timeEntriesDisplayStyleComboBox.ItemsSource = ViewModel.AvailableTimeEntryDisplayModeViewModels;
            this.Bind(ViewModel,
                vm => vm.TimeEntryDisplayMode,
                view => view.timeEntriesDisplayStyleComboBox.SelectedItem,
                displayMode => ViewModel.AvailableTimeEntryDisplayModeViewModels.FirstOrDefault(x => x.DisplayMode == displayMode),
                viewItem => (viewItem as PreferencesWindowViewModel.TimeEntryDisplayModeViewModel)?.DisplayMode ?? default(TimeEntryDisplayMode))
                .DisposeWith(d);
        }

        /// <summary>
        /// Binds the version texts, update status colour, update command, auto-install switch and
        /// change log button; runs for every user.
        /// </summary>
        private void setupUpdatesSettings(CompositeDisposable d)
        {
            // The current version is set once, while the latest version and status come from
            // streams.
            VersionTextBlock.Text = ViewModel.VersionText;

            ViewModel.LatestVersionText
                .BindTo(this, view => view.LatestVersionTextBlock.Text)
                .DisposeWith(d);

            ViewModel.UpdateStatus
                .Subscribe(updateLatestVersionForeground)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.UpdateAndRestart, view => view.UpdateAndRestartButton)
                .DisposeWith(d);

            this.Bind(ViewModel,
                    vm => vm.InstallUpdatesAutomatically,
                    view => view.installUpdatesAutomaticallyToggleSwitch.IsOn)
                .DisposeWith(d);

            showChangeLogButton.Events().Click
                .Subscribe(showChangeLog)
                .DisposeWith(d);
        }

        /// <summary>
        /// Selects the tab holding the control for the given property and focuses that control; for
        /// hot keys the inner HotKeyTextBox is used.
        /// </summary>
        private void focusOnProperty(FocusablePreferencesPropertyType type)
        {
            var control = type switch
            {
                FocusablePreferencesPropertyType.ProxyHost => proxyHostTextBox,
                FocusablePreferencesPropertyType.ReminderFromTime => reminderStartTimeTextBox,
                FocusablePreferencesPropertyType.ReminderToTime => reminderEndTimeTextBox,
                FocusablePreferencesPropertyType.StopContinueGlobalHotKey => stopContinueGlobalHotKeyBox.HotKeyTextBox,
                FocusablePreferencesPropertyType.ShowHideGlobalHotKey => showHideGlobalHotKeyBox.HotKeyTextBox,
                FocusablePreferencesPropertyType.StopStartGlobalHotKey => stopStartGlobalHotKeyBox.HotKeyTextBox,
                _ => (Control)null
            };

            // Types with no mapped control are ignored.
            if (control == null) return;

            // The owning tab is selected first so the control becomes part of the shown content;
            // UpdateLayout forces the layout pass so Focus can take effect at once, since WPF does
            // not focus an element that is not visible.
            var tabItem = control.FindLogicalAncestorOfType<TabItem>();
            tabItem.IsSelected = true;

            TabControl.UpdateLayout();
            control.Focus();
        }

        /// <summary>
        /// Runs on the save button. A declined pomodoro stop ends it before anything is saved.
        /// </summary>
        private async Task savePreferences()
        {
            if (!(await ViewModel.ConfirmPomodoroStopIfNeeded()))
                return;

            var settingsChanges = new List<SettingsGroup>();

            // The changed groups from Save are collected through AddRange into settingsChanges,
            // which is empty if nothing changed.
            await ViewModel.Save()
                .Apply(settingsChanges.AddRange);

            // Analytics are reported before the validity check, so they are sent even when the
            // window stays open.
            ViewModel.ReportAnalyticsOnSave(settingsChanges);

            // When validation fails the window stays open so the errors remain visible next to
            // their controls.
            if (ViewModel.ValidationContext.IsValid)
                Close();
        }

        /// <summary>
        /// Attaches content dialogs to rootGrid and returns the IDisposable from AttachTo, so the
        /// caller decides when the dialog is detached.
        /// </summary>
        public IDisposable AttachDialog(ModernWpf.Controls.ContentDialog contentDialog)
            => contentDialog.AttachTo(rootGrid);

        /// <summary>
        /// Runs on Closing and records position, size and window state, which OnActivated reapplies
        /// through ApplyStateSettings.
        /// </summary>
        private void saveWindowState()
        {
            var state = this.GetStateSettings(position: true, size: true, state: true, isMaximized: true, isMinimized: true);
            ViewModel.PreferencesWindowState.Save(state);
        }

        /// <summary>
        /// Completed shows the latest version in the success brush; any other status uses the
        /// accent brush.
        /// </summary>
        private void updateLatestVersionForeground(DownloadStatus status)
        {
            var brushKey = status == DownloadStatus.Completed
                ? "Brush.Success"
                : "Brush.Accent";

            // SetResourceReference looks the brush up by key as a dynamic resource, so the colour
            // follows theme changes.
            LatestVersionTextBlock.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
        }

        /// <summary>
        /// Loads the embedded change log into the WebView2 control the first time the button is
        /// clicked.
        /// </summary>
        private async Task showChangeLog()
        {
            // The button is hidden before the await, so it cannot start a second load while
            // WebView2 is starting.
            showChangeLogButton.Visibility = Visibility.Collapsed;

            // CoreWebView2 is null until this await completes, and the lines below use it.
            await changeLogWebView.EnsureCoreWebView2Async();

            // The page's colour scheme is taken from the application theme at this moment and does
            // not follow later theme changes.
            changeLogWebView.CoreWebView2.Profile.PreferredColorScheme =
                ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light
                    ? CoreWebView2PreferredColorScheme.Light
                    : CoreWebView2PreferredColorScheme.Dark;

            // Browser accelerator keys and the default context menu are turned off for the change
            // log view.
            var settings = changeLogWebView.CoreWebView2.Settings;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.AreDefaultContextMenusEnabled = false;

            // The HTML from ChangeLogManager is loaded directly, and the view is shown only after
            // navigation has been started.
            changeLogWebView.NavigateToString(ChangeLogManager.Html);
            changeLogWebView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Brings the external calendar entry point into view; only the CalendarIntegration section
        /// is handled.
        /// </summary>
        private void scrollToSection(PreferencesWindowViewModel.Section section)
        {
            if (section != PreferencesWindowViewModel.Section.CalendarIntegration)
                return;

            // The tab is collapsed for signed-out users, and then there is nothing to show.
            if (CalendarAndTimelineTabItem.Visibility != Visibility.Visible)
                return;

            FrameworkElement? controlToShow = null;

            // Whichever of the two calendar buttons is visible is chosen; if neither is,
            // controlToShow stays null and nothing happens.
            if (ConnectExternalCalendars.Visibility == Visibility.Visible)
                controlToShow = ConnectExternalCalendars;
            else if (ExternalCalendarSettings.Visibility == Visibility.Visible)
                controlToShow = ExternalCalendarSettings;

            // BringIntoView only scrolls within the content already shown and does not select the
            // calendar tab.
            controlToShow?.BringIntoView();
        }
    }
}
