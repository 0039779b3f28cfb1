using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Windows;

namespace Weldeza.WPF.Controllers;

public partial class CogWheelMenuController
{
    /// <summary>
    /// Holds the bindings to the current view model; a new view model replaces them.
    /// </summary>
    private readonly SerialDisposable viewModelBindings = new();

    /// <summary>
    /// Carries out what the menu's commands return: the windows they load, the links they make,
    /// the logout confirmation and the mini timer switch.
    /// </summary>
    private void setupBindings(CogwheelMenuViewModel viewModel)
    {
        if (viewModelBindings.Disposable is null)
            viewModelBindings.DisposeWith(disposable);

        var bindings = new CompositeDisposable();
        viewModelBindings.Disposable = bindings;

        Observable.Merge(viewModel.OpenPreferences, viewModel.CheckForUpdates)
            .ObserveOnMainThread()
            .Subscribe(openWindow<PreferencesWindow, PreferencesWindowViewModel>)
            .DisposeWith(bindings);

        viewModel.OpenExportImport
            .ObserveOnMainThread()
            .Subscribe(openWindow<ExportImportWindow, ExportImportWindowViewModel>)
            .DisposeWith(bindings);

        viewModel.OpenFeedback
            .ObserveOnMainThread()
            .Subscribe(openWindow<FeedbackWindow, FeedbackWindowViewModel>)
            .DisposeWith(bindings);

        Observable.Merge(viewModel.OpenReports, viewModel.OpenWebApp, viewModel.OpenMobileApps, viewModel.OpenPlanApp)
            .Subscribe(Browser.OpenUrl)
            .DisposeWith(bindings);

        viewModel.LogoutConfirmationDialog
            .BindToView(containerWindow)
            .DisposeWith(bindings);

        viewModel.OpenEditTimeEntryDialog
            .BindToView(containerWindow)
            .DisposeWith(bindings);

        viewModel.MiniTimerViewModel
            .ObserveOnMainThread()
            .Subscribe(switchMiniTimerMode)
            .DisposeWith(bindings);
    }

    /// <summary>
    /// One window of each kind: an open one is brought forward instead of opening another.
    /// </summary>
    private void openWindow<TWindow, TViewModel>(TViewModel windowViewModel)
        where TWindow : Window
        where TViewModel : class
    {
        var openWindow = Application.Current.Windows.OfType<TWindow>().FirstOrDefault();
        if (openWindow != null)
        {
            openWindow.Activate();
            return;
        }

        containerWindow.OpenChildWindow(windowViewModel);
    }
}
