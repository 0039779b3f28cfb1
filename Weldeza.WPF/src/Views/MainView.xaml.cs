/*
 * Binds the tab strip, onboarding hints, notification bar and update button to the view model. It
 * also relays view model signals to the hosting window: taskbar progress, title, tray status icon,
 * tray balloons, idle notification window, topmost state and show/hide. Wiring happens inside
 * WhenActivated, so subscriptions added to the activation's disposables end when the view
 * deactivates. The host window is resolved once per activation and passed to helpers that check it
 * is a MainWindow before touching its parts.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;
using static Weldeza.Shared.Ensure;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Windows;
using Weldeza.WPF.Controls;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.WPF.Views
{
    public partial class MainView : ReactiveUserControl<MainViewModel>
    {
        /// <summary>
        /// The idle notification window currently open, kept so a new idle notification can close
        /// the previous one first; null until one is shown.
        /// </summary>
        private IWindowFor<IdleNotificationViewModel> idleNotificationWindow;

        public MainView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Checked first because every binding below reads members of ViewModel directly.
                Argument.IsNotNull(ViewModel, nameof(ViewModel));

                this.OneWayBind(ViewModel, vm => vm.Tabs, view => view.tabControl.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedTab, view => view.tabControl.SelectedItem)
                    .DisposeWith(disposables);

                ViewModel.ShowCalendarViewTabHint
                    .BindTo(this, view => view.onboardingHintCalendarViewTab.IsOpen)
                    .DisposeWith(disposables);

                // The popup's skip and dismiss actions are plain assignments rather than bindings,
                // so they take the values the view model holds at activation.
                onboardingHintCalendarViewTab.SkipStep = ViewModel.SkipCalendarViewTabHint;

                onboardingHintCalendarViewTab.DismissFlow = ViewModel.DismissCalendarOnboarding;

                ViewModel.ShowPomodoroViewTabHint
                    .BindTo(this, view => view.onboardingHintPomodoroViewTab.IsOpen)
                    .DisposeWith(disposables);

                onboardingHintPomodoroViewTab.SkipStep = ViewModel.SkipPomodoroViewTabHint;

                onboardingHintPomodoroViewTab.DismissFlow = ViewModel.DismissPomodoroOnboarding;

                // The "as" cast yields null when the host is not a MainWindow.
                var window = Window.GetWindow(this) as MainWindow;

                ViewModel.PomodoroSessionProgress
                    .ObserveOnMainThread()
                    .Subscribe(window.UpdateTaskbarProgress)
                    .DisposeWith(disposables);

                // CombineLatest emits only once all three titles have produced a value, then again
                // whenever any one changes, so the title is rebuilt from the latest three each
                // time.
                ViewModel.StatusTitle
                    .CombineLatest(ViewModel.DescriptionTitle, ViewModel.ProjectTitle,
                        (status, description, project) => (status, description, project))
                    .Subscribe(@params => updateTitle(window, @params.status, @params.description, @params.project))
                    .DisposeWith(disposables);

                // The extra action passed to DisposeWith sets the tray status icon to not running,
                // so it does not keep showing a running state tied to this activation.
                ViewModel.IsRunning
                    .Subscribe(isRunning => updateStatusIcon(window, isRunning))
                    .DisposeWith(disposables, () => updateStatusIcon(window, false));

                ViewModel.NotificationMessage
                    .Subscribe(msg =>
                    {
                        // A null or empty message hides the bar with Hidden, which keeps its
                        // layout space, rather than Collapsed.
                        notificationArea.Visibility = string.IsNullOrEmpty(msg) ? Visibility.Hidden : Visibility.Visible;
                        txtNotificationMessage.Text = msg;
                    });

                this.BindCommand(ViewModel, vm => vm.CloseNotification, view => view.btnCloseNotification);

                timerView.ViewModel = ViewModel.TimerViewModel;

                ViewModel.TriggerReminderPopup
                    .Subscribe(_ => showReminderNotification(window))
                    .DisposeWith(disposables);

                ViewModel.TriggerPomodoroNotification
                    .Subscribe(message => showPomodoroNotification(window, message))
                    .DisposeWith(disposables);

                ViewModel.ForceClosePomodoroNotification.Subscribe(_ => forceClosePomodoroNotification(window));

                ViewModel.TriggerAutotrackingCreateTimeEntryConfirmation
                    .Subscribe(context => showAutotrackingCreateTimeEntryConfirmationNotification(context, window))
                    .DisposeWith(disposables);

                ViewModel.ShowIdleNotification
                    .Subscribe(showIdleNotification)
                    .DisposeWith(disposables);

                // Each signal is mapped to the hosting window, which then toggles between shown
                // and hidden.
                ViewModel.ShowOrHideWindow
                    .SelectValue(window)
                    .Subscribe(c => c.ShowOrHide())
                    .DisposeWith(disposables);

                ViewModel.KeepWindowOnTop
                    .Subscribe(topmost => window.Topmost = topmost)
                    .DisposeWith(disposables);

                ViewModel.Theme.Subscribe(theme => Theming.ApplyApplicationTheme(theme)).DisposeWith(disposables);

                ViewModel.DeprecatedNotification
                    .Subscribe(_ => deprecatedNotification.Visibility = Visibility.Visible)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.UpdateAndRestart, view => view.updateButton)
                    .DisposeWith(disposables);

                // Each dialog interaction is bound to this view so its handler is removed on
                // deactivation.
                ViewModel.GoalAchievementDialog.BindToView(this).DisposeWith(disposables);
                ViewModel.TryWeldezaModal.BindToView(this).DisposeWith(disposables);
                ViewModel.ShouldContinueWithoutArchivedProjectDialog.BindToView(this).DisposeWith(disposables);

                // The null-conditional call does nothing when no MainWindow host was found.
                ViewModel.BringAppToForeground.Subscribe(_ => window?.BringOnTop())
                    .DisposeWith(disposables);

                // Placement looks up the TabItem headers generated from the Tabs binding above, so
                // it runs after that binding is set up.
                setupPlacementForOnboardingHint();
            });
        }

        private void showIdleNotification(IdleNotificationViewModel viewModel)
        {
            // Closing before reopening keeps at most one idle notification window from this view.
            idleNotificationWindow?.Close();
            idleNotificationWindow = viewModel.OpenWindowOnTop<IdleNotificationViewModel>();
        }

        private void setupPlacementForOnboardingHint()
        {
            placeHintOnTabItem(typeof(CalendarViewModel), onboardingHintCalendarViewTab);
            placeHintOnTabItem(typeof(PomodoroViewModel), onboardingHintPomodoroViewTab);
        }
        
        private void placeHintOnTabItem(Type viewModelType, SimpleOnboardingPopup popup)
        {
            // Searches the tab control's template for the UniformGrid named HeaderPanel and takes
            // the first TabItem whose Header is exactly the given type; subclasses do not match,
            // and with no match the popup target is set to null.
            var tabItem = tabControl.FindChild<UniformGrid>("HeaderPanel")
                .Children.OfType<TabItem>().FirstOrDefault(w => w.Header.GetType() == viewModelType);

            popup.PopupPlacementTarget = tabItem;
        }

        private void updateTitle(Window window, string statusTitle, string descriptionTitle, string projectTitle)
        {
            if (!(window is MainWindow mainWindow)) return;

            bool descriptionTitleIsEmpty = string.IsNullOrWhiteSpace(descriptionTitle),
                projectTitleIsEmpty = string.IsNullOrWhiteSpace(projectTitle),
                statusTitleIsEmpty = string.IsNullOrWhiteSpace(statusTitle);

            // Example: description "Write", project "Docs", status "Paused" gives status " •
            // Paused" and project " • Docs". Status "Running" with both others blank gives no
            // separator and just "Running".
            var statusSeparator = (descriptionTitleIsEmpty && projectTitleIsEmpty) || statusTitleIsEmpty ? "" : " • ";
            mainWindow.statusTitle.Text = statusSeparator + statusTitle;
            mainWindow.descriptionTitle.Text = descriptionTitle;

            var projectSeparator = descriptionTitleIsEmpty || projectTitleIsEmpty ? "" : " • ";
            mainWindow.projectTitle.Text = projectSeparator + projectTitle;

            // The window title puts status last: the example above yields "Write • Docs • Paused".
            var titleText = mainWindow.descriptionTitle.Text + mainWindow.projectTitle.Text + mainWindow.statusTitle.Text;

            // With all three parts blank, both the status text and the window title fall back to
            // the app title.
            if (string.IsNullOrWhiteSpace(titleText))
            {
                mainWindow.statusTitle.Text = Weldeza.Shared.Resources.AppTitle;
                titleText = Weldeza.Shared.Resources.AppTitle;
            }

            window.Title = titleText;
        }

        /// <summary>
        /// The tray balloons are built on the UI thread, whatever thread the view model signals on.
        /// </summary>
        private void showReminderNotification(Window window)
            => window.Dispatcher.Invoke(() =>
            {
                // Invoke is synchronous, so the signalling thread waits until the balloon has been
                // built.
                if (window is MainWindow mainWindow)
                    mainWindow.TaskbarIcon.ShowReminder(window.BringOnTop, startAndFocusDescription(TimeEntryStartOrigin.ReminderNotification));
            });

        private void showPomodoroNotification(Window window, PomodoroNotificationMessage message)
            => window.Dispatcher.Invoke(() =>
            {
                // The continue action runs the view model command for the time entry carried in
                // the message; Subscribe is what makes the ReactiveUI command execute.
                if (window is MainWindow mainWindow)
                    mainWindow.TaskbarIcon.ShowPomodoroNotification(
                        window.BringOnTop,
                        () => ViewModel.PomodoroContinueTimeEntry.Execute(message.TimeEntryToContinue).Subscribe(),
                        startAndFocusDescription(TimeEntryStartOrigin.PomodoroNotification),
                        message);
            });

        private void showAutotrackingCreateTimeEntryConfirmationNotification(
            AutotrackingTimeEntryCreationConfirmationContext context, Window window)
            => window.Dispatcher.Invoke(() =>
            {
                // For any other host the request is answered with false at once, so the context
                // still receives a result.
                if (window is MainWindow mainWindow)
                    mainWindow.TaskbarIcon.ShowAutotrackingCreateTimeEntryConfirmationNotification(
                        context.CreationRequest, window.BringOnTop, context.ReportResult);
                else
                    context.ReportResult(false);
            });

        /// <summary>
        /// Returns a deferred action: the timer's command runs only when the balloon invokes it,
        /// and Subscribe is what starts it.
        /// </summary>
        private Action startAndFocusDescription(TimeEntryStartOrigin origin)
            => () => ViewModel.TimerViewModel.StartAndFocusDescription.Execute(origin).Subscribe();

        private void forceClosePomodoroNotification(Window window)
        {
            // Only a MainWindow has a tray icon whose balloon can be closed; other hosts are
            // ignored.
            if (!(window is MainWindow mainWindow)) return;
            mainWindow.TaskbarIcon.CloseBalloon();
        }

        private void updateStatusIcon(Window window, bool isRunning)
        {
            // The tray icon controller switches the icon between the running and not-running
            // states.
            if (window is MainWindow mainWindow)
                mainWindow.TaskBarIconController.UpdateStatusIcon(isRunning);
        }
    }
}
