/*
 * Main application window: it hosts the routed views and wires the cogwheel menu, tray icon,
 * taskbar buttons, jump list, news feed and update buttons to RootViewModel. The constructor does
 * one-time setup (dependencies, tray controller, quit command, accent colour, menu controller),
 * then registers activation logic whose subscriptions are all tied to the activation's
 * CompositeDisposable. Position, size and state are saved on Closing and StateChanged, while
 * visibility goes to local settings through the show/hide methods, the visible-change event and
 * window close requests. Taskbar buttons, the jump list and the taskbar edit-dialog binding are
 * rebuilt whenever the TaskbarViewModel changes, disposing the previous ones first.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Shell;
using Hardcodet.Wpf.TaskbarNotification;
using ModernWpf.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Storage.Settings;
using Weldeza.WPF.Controllers;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Startup;
using Weldeza.WPF.Views.ContentDialog;
using static Weldeza.WPF.Extensions.VisibilityConverterExtensions;
using System.Windows.Controls.Primitives;
using Weldeza.WPF.Automation;
using Weldeza.WPF.Services.Win32;


namespace Weldeza.WPF.Windows
{
    public partial class MainWindow : BaseWindow<RootViewModel>, ICanAttachDialog
    {
        /// <summary>
        /// Minimum heights picked by setHeight from the timer view's buttons position: 130 when the
        /// buttons wrap onto their own lines, 94 when they sit on the description's line.
        /// </summary>
        private const int minHeightWhenTimerViewButtonsAreInMultipleLines = 130;
        private const int minHeightWhenTimerViewButtonsAreInLineWithDescription = 94;

        private CogWheelMenuController cogwheelMenuController;

        /// <summary>
        /// Shared by the cogwheel menu setup and the Ctrl+Q binding; its bool tells onQuit whether
        /// the quit came from the keyboard shortcut.
        /// </summary>
        private RelayCommand<bool> quitCommand;

        private ILocalSettings localSettings;
        private IPreferencesInteractorFactory preferencesInteractor;
        private IPathProvider pathProvider;
        /// <summary>
        /// Holds the binding of the current taskbar view model's edit dialog, so it can be disposed
        /// when that view model is replaced.
        /// </summary>
        private IDisposable taskBarOpenEditTimeEntryDialogInteractionDisposable;

        /// <summary>
        /// True when the window is hidden or visible but not active; ShowOrHide then brings it
        /// forward instead of hiding it, e.g. a window behind another app is raised rather than
        /// hidden.
        /// </summary>
        public bool CanBeShown => !IsVisible || !IsActive;
        public TaskBarIconController TaskBarIconController { get; private set; }
        public TaskbarButtonsController TaskbarButtonsController { get; private set; }
        public JumpListController JumpListController { get; private set; }

        public MainWindow()
        {
            InitializeComponent();

            // Runs before activation because initializeWhenActivated uses the menu controller,
            // tray controller and quit command created here.
            initializeOnce();

            this.WhenActivated(initializeWhenActivated);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // OnSourceInitialized is raised once the native window handle exists, so
            // window-message setup and the global hotkey handler are initialised here rather than
            // in the constructor.
            WindowMessages.Initialize(this);
            GlobalHotkeyHandler.Initialize();
        }

        private void onQuit(bool originatesFromKeyboardShortcut)
        {
            // The view model is told about the quit before the tray icon is cleaned up and the
            // application shuts down.
            ViewModel.OnQuit(originatesFromKeyboardShortcut);

            TaskBarIconController.CleanupTaskbarIcon();
            Application.Current.Shutdown();
        }

        private void initializeOnce()
        {
            localSettings = WpfDependencyContainer.Instance.LocalSettings;
            preferencesInteractor = WpfDependencyContainer.Instance.InteractorFactory.Preferences;
            pathProvider = WpfDependencyContainer.Instance.PathProvider;

            TaskBarIconController = new TaskBarIconController(this, TaskbarIcon);

            quitCommand = new RelayCommand<bool>(onQuit);

            // Corrects the accent colour on each theme change; this subscription is not tied to
            // activation and lasts as long as the window.
            Theming.ThemeChanged
                .StartImmediately()
                .Subscribe(Theming.EnsureCorrectAccentColor);

            cogwheelMenuController = CogWheelMenuController.Setup(FindResource, this, quitCommand);
        }

        private void initializeWhenActivated(CompositeDisposable disposable)
        {
            DataContext = ViewModel;

            RoutedViewHost.Router = ViewModel.Router;

            // One controller builds both the cogwheel menu and the tray icon's context menu, so
            // both menus get their entries from the same setup.
            cogwheelMenuController.CreateMenu(cogwheelMenu);
            cogwheelMenuController.CreateMenu(TaskbarIcon.ContextMenu);
            ViewModel.WhenAnyValue(vm => vm.CogwheelMenuViewModel)
                .Subscribe(cogwheelMenuController.SetViewModel)
                .DisposeWith(disposable);

            // The cogwheel's shortcuts work here too, bound to its view model of the moment (a new
            // one comes with each login and logout).
            var shortcuts = new SerialDisposable().DisposeWith(disposable);
            // SerialDisposable drops the previous shortcut bindings each time a new cogwheel view
            // model arrives, so only one set is active.
            ViewModel.WhenAnyValue(vm => vm.CogwheelMenuViewModel)
                .Subscribe(_ => shortcuts.Disposable = cogwheelMenuController.BindKeyboardShortcuts(this))
                .DisposeWith(disposable);

            // The controller itself is disposed when the activation ends, together with the
            // subscriptions above.
            cogwheelMenuController.DisposeWith(disposable);

            ViewModel.WhenAnyValue(vm => vm.TrayToolTipViewModel)
                .Subscribe(TaskBarIconController.SetViewModel)
                .DisposeWith(disposable);

            // setupAutoTrackButtonViewModelBindings receives each AutoTrackButtonViewModel along
            // with a CompositeDisposable for that view model's bindings.
            this.WhenAnyViewModel(view => view.ViewModel.AutoTrackButtonViewModel,
                    setupAutoTrackButtonViewModelBindings)
                .DisposeWith(disposable);

            // Passes true so onQuit knows the quit came from the shortcut.
            this.BindKeyboardShortcut(quitCommand, true, Key.Q, ModifierKeys.Control)
                .DisposeWith(disposable);

            this.Events()
                .Closing
                .Subscribe(_ => saveWindowState())
                .DisposeWith(disposable);

            this.Events()
                .StateChanged
                .Subscribe(_ => saveWindowState())
                .DisposeWith(disposable);

            this.ApplyStateSettings(ViewModel.MainWindowState.CurrentValue);

            // DistinctUntilChanged stops MinHeight from being reset for a repeated position;
            // setHeight changes window sizes, so it runs on the main thread.
            ViewModel.TimerViewButtonsPosition
                .DistinctUntilChanged()
                .ObserveOnMainThread()
                .Subscribe(setHeight)
                .DisposeWith(disposable);

            // The style name is chosen first and the resource lookup is done after switching to
            // the main thread; a missing key yields a null style.
            ViewModel.NewsFeedViewModel.HasUnreadNews
                .Select(hasNews => hasNews ? "Weldeza.NewsFeedButtonAccent" : "Weldeza.NewsFeedButton")
                .ObserveOnMainThread()
                .Select(styleName => Application.Current.Resources[styleName] as Style)
                .Subscribe(style => NewsFeedButton.Style = style)
                .DisposeWith(disposable);

            ViewModel.NewsFeedViewModel.HasNews
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .ObserveOnMainThread()
                .BindTo(this, view => view.NewsFeedButton.Visibility)
                .DisposeWith(disposable);

            NewsFeedButton.Events()
                .Click
                .SelectUnit()
                .InvokeCommand(ViewModel.NewsFeedViewModel.OpenNewsFeedWindow)
                .DisposeWith(disposable);

            ViewModel.NewsFeedViewModel.OpenNewsFeedWindow
                .Subscribe(openNewsFeedWindowIfNotAlreadyOpen)
                .DisposeWith(disposable);

            // The auto-track button is shown only while the router's current view model is a
            // MainViewModel.
            ViewModel.Router.CurrentViewModel
                .Select(vm => vm is MainViewModel)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .ObserveOnMainThread()
                .BindTo(this, view => view.AutoTrackButton.Visibility)
                .DisposeWith(disposable);

            ViewModel.IsUpdateAvailable
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .ObserveOnMainThread()
                .BindTo(this, view => view.UpdateAvailableButton.Visibility)
                .DisposeWith(disposable);

            // A click uses the latest cogwheel view model, skips it while null and runs its
            // CheckForUpdates command; SelectMany lets each click start its own execution.
            UpdateAvailableButton.Events().Click
                .SelectUnit()
                .WithLatestFrom(
                    this.WhenAnyValue(window => window.ViewModel.CogwheelMenuViewModel),
                    (_, vm) => vm
                )
                .WhereNotNull()
                .SelectMany(vm => vm.CheckForUpdates.Execute())
                .Subscribe()
                .DisposeWith(disposable);

            ViewModel
                .WhenAnyValue(vm => vm.TaskbarViewModel)
                .Subscribe(onTaskbarViewModelChanged)
                .DisposeWith(disposable);

            // Only the change to visible is saved here; hiding is saved by
            // HideAndSaveVisibilityState and by close requests.
            this.Events().IsVisibleChanged
                .Select(args => (bool)args.NewValue)
                .Where(CommonFunctions.IsTrue)
                .Subscribe(saveWindowVisibility)
                .DisposeWith(disposable);

            WindowMessages.OnMainWindowCloseRequested()
                .SelectValue(false)
                .Subscribe(saveWindowVisibility)
                .DisposeWith(disposable);

            ViewModel.PomodoroStopConfirmationDialog
                .BindToView(this)
                .DisposeWith(disposable);

            ViewModel.PomodoroStartConfirmationDialog
                .BindToView(this)
                .DisposeWith(disposable);

            ViewModel.PomodoroAutotrackingAndIdleDisclaimerDialog
                .BindToView(this)
                .DisposeWith(disposable);

            ViewModel.AutoTrackInfoDialog
                .BindToView(this)
                .DisposeWith(disposable);

            // Preferences are read again on every activation, so a changed keep-on-top setting
            // applies the next time the window is activated.
            this.Events().Activated
                .Subscribe(updateKeepOnTop)
                .DisposeWith(disposable);
        }

        private async Task updateKeepOnTop()
        {
            var preferences = await preferencesInteractor.Get().Execute();
            if (!preferences.KeepWindowOnTop)
            {
                Topmost = false;
                return;
            }
            // Topmost is a dependency property, so setting it to true again when it is already
            // true changes nothing; clearing it first makes the true assignment take effect again.
            Topmost = false;
            Topmost = true;
        }

        private void onTaskbarViewModelChanged(TaskbarViewModel viewModel)
        {
            // The old controllers are disposed before new ones are built on the new view model, so
            // the taskbar item and jump list have one controller each.
            TaskbarButtonsController?.Dispose();
            TaskbarButtonsController = new TaskbarButtonsController(taskBarItemInfo, viewModel);

            taskBarOpenEditTimeEntryDialogInteractionDisposable?.Dispose();
            taskBarOpenEditTimeEntryDialogInteractionDisposable =
                ViewModel.TaskbarViewModel.OpenEditTimeEntryDialog
                    .BindToView(this);

            JumpListController?.Dispose();
            JumpListController = new JumpListController(viewModel, pathProvider);
        }

        private void setupAutoTrackButtonViewModelBindings(AutoTrackButtonViewModel viewModel,
            CompositeDisposable disposable)
        {
            // Without a view model no bindings are made and the button's click does nothing.
            if (viewModel == null) return;

            AutoTrackButton.Events().Click
                .SelectValue(null as TimeEntry)
                .InvokeCommand(viewModel.ShowAutotrackingInfoDialog)
                .DisposeWith(disposable);

            viewModel.ShowAutoTrackButtonHint
                .BindTo(this, view => view.onboardingHintAutoTrackButton.IsOpen)
                .DisposeWith(disposable);

            // These are plain property assignments, not disposables, so the next view model's
            // commands simply replace them.
            onboardingHintAutoTrackButton.SkipStep = viewModel.SkipAutoTrackButtonHint;
            onboardingHintAutoTrackButton.DismissFlow = viewModel.DismissAutoTrackButtonOnboarding;
        }

        public void UpdateTaskbarProgress(double progress)
        {
            // Turns a percentage into the remaining fraction rounded to two places, e.g. 25 gives
            // 0.75; 100 gives 0, and so does 99.6, whose 0.004 rounds to 0.
            progress = Math.Round((100 - progress) / 100, 2);

            // A zero fraction hides the taskbar progress by setting the state to None instead of
            // showing an empty bar.
            if (progress == 0)
            {
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
                return;
            }

            // The state is set to Normal only when it differs, e.g. after a previous value of 0
            // set it to None.
            if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Normal)
            {
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            }

            taskBarItemInfo.ProgressValue = progress;
        }

        private void openWindowIfNotAlreadyOpen<TWindow, TViewModel>(TViewModel viewModel)
            where TWindow : Window
            where TViewModel : class
        {
            // Any open window of type TWindow in the application is activated instead of opening a
            // second one.
            var openWindow = Application.Current.Windows.OfType<TWindow>().FirstOrDefault();
            if (openWindow != null)
            {
                openWindow.Activate();
                return;
            }
            
            this.OpenChildWindow(viewModel);
        }
        
        private void openNewsFeedWindowIfNotAlreadyOpen() =>
            this.openWindowIfNotAlreadyOpen<NewsFeedWindow, NewsFeedViewModel>(ViewModel.NewsFeedViewModel);

        private void setHeight(TimerViewModel.ButtonsPosition buttonsPosition)
        {
            // Checked before MinHeight changes: a window sitting at its minimum follows the new
            // minimum, e.g. at 94 switching to multiple lines sets Height to 130, and at 130
            // switching back shrinks it to 94; a window enlarged to 300 keeps its height.
            var isWhenSizeToContent = ActualHeight == MinHeight;
            MinHeight = buttonsPosition == TimerViewModel.ButtonsPosition.SameLine
                ? minHeightWhenTimerViewButtonsAreInLineWithDescription
                : minHeightWhenTimerViewButtonsAreInMultipleLines;

            if (isWhenSizeToContent)
            {
                Height = MinHeight;
            }
        }
        
        public IDisposable AttachDialog(ContentDialog contentDialog)
        {
            // Dialogs go in row 1 of rootGrid; the IDisposable returned by AttachTo is passed back
            // to the caller.
            contentDialog.SetGridPosition(1);
            return contentDialog.AttachTo(rootGrid);
        }

        public void ShowAndSaveVisibilityState()
        {
            saveWindowVisibility(true);
            Show();
        }

        public void HideAndSaveVisibilityState()
        {
            saveWindowVisibility(false);
            Hide();
        }

        /// <summary>
        /// CanBeShown decides between raising the window and hiding it with its visibility saved.
        /// </summary>
        public void ShowOrHide()
        {
            if (CanBeShown)
                this.BringOnTop();
            else
                HideAndSaveVisibilityState();
        }

        private void saveWindowState()
        {
            // Captures position, size, window state and both maximised and minimised flags for
            // ApplyStateSettings to restore on the next activation.
            var mainWindowState = this.GetStateSettings(
                position: true,
                size: true,
                state: true,
                isMaximized: true,
                isMinimized: true
            );
            ViewModel.MainWindowState.Save(mainWindowState);
        }

        /// <summary>
        /// Writes only the visibility flag to local settings.
        /// </summary>
        private void saveWindowVisibility(bool isVisible)
            => localSettings.IsMainWindowVisible.Save(isVisible);

        protected override AutomationPeer OnCreateAutomationPeer() => new FakeWindowsPeer(this);
    }
}
