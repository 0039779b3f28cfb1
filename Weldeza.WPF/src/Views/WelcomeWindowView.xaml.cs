/*
 * Drives the first-run onboarding screen shown inside the main window. On activation it locks the
 * main window at a fixed size with its toolbar buttons hidden. It then wires the sync status and
 * commands, two-way binds the theme choice to a tab control, and shows only the current onboarding
 * step. When the view model signals FinishOnboarding, the window is restored and the view model
 * navigates on to the main view. All subscriptions go into the activation's CompositeDisposable,
 * so they end on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.Core.Sync;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Windows;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Views;

public partial class WelcomeWindowView : ReactiveUserControl<WelcomeWindowViewModel>
{
    public WelcomeWindowView()
    {
        InitializeComponent();
        this.WhenActivated(onActivated);
    }

    private void onActivated(CompositeDisposable disposable)
    {
        // Sets the DataContext for XAML bindings that read from it rather than through ReactiveUI
        // bindings.
        DataContext = ViewModel;

        // The cast throws unless the application's main window is a MainWindow. The size stays at
        // 828 by 510 because resizing is turned off.
        var mainWindow = (MainWindow)Application.Current.MainWindow;
        mainWindow.ResizeMode = ResizeMode.NoResize;
        mainWindow.CogButton.Visibility = System.Windows.Visibility.Hidden;
        mainWindow.AutoTrackButton.Visibility = System.Windows.Visibility.Hidden;
        mainWindow.Width = 828;
        mainWindow.Height = 510;

        // ObserveOnMainThread ensures the window properties changed in
        // restoreResizeModeAndNavigate are touched on the UI thread.
        disposable.Add(
            ViewModel.FinishOnboarding.ObserveOnMainThread().Subscribe(restoreResizeModeAndNavigate)
        );

        setupSyncProgress(disposable);
        setupAppearanceSettings(disposable);

        // One step shows at a time: the intent choice, then the theme.
        disposable.Add(
            this.OneWayBind(ViewModel, vm => vm.CurrentStep, view => view.timeTrackingIntentGrid.Visibility,
                step => (step == WelcomeOnboardingStep.GettingToKnowTheApp).CollapseIfFalse())
        );

        disposable.Add(
            this.OneWayBind(ViewModel, vm => vm.CurrentStep, view => view.appearanceGrid.Visibility,
                step => (step == WelcomeOnboardingStep.ThemeChoice).CollapseIfFalse())
        );
    }

    /// <summary>
    /// Reverses the button hiding and resize lock from onActivated. It leaves the window at the
    /// onboarding size and sets CanResizeWithGrip rather than whatever mode the window had before.
    /// </summary>
    private void restoreResizeModeAndNavigate()
    {
        var mainWindow = (MainWindow)Application.Current.MainWindow;
        mainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
        mainWindow.AutoTrackButton.Visibility = System.Windows.Visibility.Visible;
        mainWindow.CogButton.Visibility = System.Windows.Visibility.Visible;

        ViewModel.NavigateToMainView();
    }

    private void setupSyncProgress(CompositeDisposable disposable)
    {
        // updateSyncProgressLayout sets control properties directly, so SyncProgress is expected
        // to emit on the UI thread.
        disposable.Add(
            ViewModel.SyncProgress.Subscribe(updateSyncProgressLayout)
        );
        
        disposable.Add(
            this.BindCommand(ViewModel, vm => vm.Sync, view => view.syncButton)
        );

        disposable.Add(
            this.BindCommand(ViewModel, vm => vm.LogOut, view => view.logOutButton)
        );
    }

    private void setupAppearanceSettings(CompositeDisposable disposable)
    {
        // Index 1 means Dark and 0 means Light. Going from view to view model, any index other
        // than 0 becomes Dark, so -1 with no tab selected maps to Dark.
        disposable.Add(
            this
                .Bind(ViewModel, vm => vm.Theme, view => view.appearanceTab.SelectedIndex, 
                    uiMode => uiMode == UiMode.Dark ? 1 : 0, // View model to view
                    index => index == 0 ? UiMode.Light : UiMode.Dark /* View to view model */) 
        );

        // Applies the theme as soon as the tab index changes. This includes the first time the
        // binding above sets the index from the view model.
        disposable.Add(
            appearanceTab
                .WhenAnyValue(tab => tab.SelectedIndex)
                .Select(index => index == 0 ? UiMode.Light : UiMode.Dark)
                .Subscribe(Theming.ApplyApplicationTheme)
        );
    }

    /// <summary>
    /// Each sync state decides which panels are visible, so only one of progress, failure and
    /// content is shown. Values not listed in the switch leave the layout unchanged.
    /// </summary>
    private void updateSyncProgressLayout(SyncProgress progress)
    {
        switch (progress)
        {
            // While syncing, the button is disabled and labelled as syncing, so a second sync
            // cannot start.
            case SyncProgress.Syncing:
                syncProgressPanel.Visibility = System.Windows.Visibility.Visible;
                syncingPanel.Visibility = System.Windows.Visibility.Visible;
                syncFailedPanel.Visibility = System.Windows.Visibility.Hidden;
                contentPanel.Visibility = System.Windows.Visibility.Hidden;
                navigationPanel.Visibility = System.Windows.Visibility.Hidden;
                syncButton.IsEnabled = false;
                syncButton.Content = Weldeza.Shared.Resources.Syncing;
                break;

            // Only the panels change here; syncButton keeps the state the earlier case gave it.
            case SyncProgress.Synced:
                syncProgressPanel.Visibility = System.Windows.Visibility.Hidden;
                contentPanel.Visibility = System.Windows.Visibility.Visible;
                navigationPanel.Visibility = System.Windows.Visibility.Visible;
                break;

            // Failure and offline detection share one layout: the failure panel shows and the
            // button returns as an enabled retry.
            case SyncProgress.Failed or SyncProgress.OfflineModeDetected:
                syncProgressPanel.Visibility = System.Windows.Visibility.Visible;
                syncingPanel.Visibility = System.Windows.Visibility.Hidden;
                syncFailedPanel.Visibility = System.Windows.Visibility.Visible;
                contentPanel.Visibility = System.Windows.Visibility.Hidden;
                navigationPanel.Visibility = System.Windows.Visibility.Hidden;
                syncButton.IsEnabled = true;
                syncButton.Content = Weldeza.Shared.Resources.RetrySync;
                break;
        }
    }
}
