#define USE_ANALYTICS

using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using Windows.UI.Popups;
using Microsoft.Win32;
using ReactiveUI;
using Sentry;
using Splat;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Shared;
using Weldeza.Storage.Settings;
using Weldeza.WPF.CommandLineInterface;
using Weldeza.WPF.ErrorHandling;
using Weldeza.Core.Services;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Services.Analytics;
using Weldeza.WPF.Services.DeepLink;
using Weldeza.WPF.Startup;
using Weldeza.WPF.Windows;
using SystemEvents = Microsoft.Win32.SystemEvents;

namespace Weldeza.WPF
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Handlers are installed first so that failures in the rest of startup are reported.
            UnhandledExceptionHandler.InitializeFor(AppDomain.CurrentDomain);
            RenderThreadExceptionHandler.InitializeFor(this);
            TitleBarButtonOverflowExceptionHandler.InitializeFor(this);

            var pathProvider = new PathProvider();
            SquirrelUpdateService.InitializeSquirrelBasedApp(pathProvider);

            // A non-main instance has already forwarded its arguments inside this constructor, so
            // it only has to exit.
            var singleInstanceManager = new SingleInstanceAppManager(e.Args, pathProvider.ApplicationExecutablePath);
            if (!singleInstanceManager.IsMainInstance)
            {
                Shutdown(2);
                return;
            }

            Weldeza.Shared.Resources.Culture = CultureInfo.CurrentCulture;

            // Removed at compile time unless USE_ANALYTICS is defined.
            setupAnalytics();

            WpfDependencyContainer.EnsureInitialized();
            var dependencyContainer = WpfDependencyContainer.Instance;

            // Must run before the theme is applied, because the theme comes from stored
            // preferences.
            dependencyContainer.EnsureDatabaseInitialized();

            ViewRegistrar.RegisterViews(Locator.CurrentMutable);
            ViewRegistrar.RegisterValueConverters(Locator.CurrentMutable);
            applyApplicationTheme(dependencyContainer);

            // Pipe events arrive on background tasks, so they are moved to the UI thread before
            // touching windows.
            singleInstanceManager.ArgumentsReceived
                .ObserveOnMainThread()
                .Subscribe((_) => { bringOnTopMainWindow(); });

            singleInstanceManager.ShutDown
                .ObserveOnMainThread()
                .Subscribe((_) => { Shutdown(3); });

            new DeepLinkHandler(singleInstanceManager, dependencyContainer.AnalyticsService, dependencyContainer.InstallationId, e.Args.FirstOrDefault());

            new CommandLineManager(singleInstanceManager, e.Args, dependencyContainer);

            // Runs last, so the command-line and deep-link handlers are already subscribed when
            // the window appears.
            activateMainWindow(e.Args.FirstOrDefault(), singleInstanceManager,  dependencyContainer);
        }

        private void applyApplicationTheme(WpfDependencyContainer dependencyContainer)
        {
            // Blocks until preferences load, so the theme is set before any window is created.
            var preferences = dependencyContainer.InteractorFactory.Preferences.Get().Execute().Result;
            Services.Theming.ApplyApplicationTheme(preferences.Theme);
        }

        private static void activateMainWindow(
            string argument,
            SingleInstanceAppManager appInstance,
            WpfDependencyContainer dependencyContainer)
        {
            var mainWindow = new MainWindow();
            mainWindow.ViewModel = dependencyContainer.RootViewModel;

            mainWindow.ViewModel.Navigate(getMostAccessibleViewModel(dependencyContainer, mainWindow));

            // When shutdown was requested during startup, the window is created but never shown.
            if (appInstance.ShouldShutDown)
                return;

            try
            {
                if (isAutostart(argument))
                {
                    // An autostart launch restores the last saved visibility instead of always
                    // showing the window.
                    handleAutostart(mainWindow);
                }
                else
                {
                    mainWindow.ShowAndSaveVisibilityState();
                }
            }
            catch (ArgumentException)
            {
            }
        }

        private static bool isAutostart(string argument)
            => argument?.StartsWith("autostart") ?? false;

        private static void handleAutostart(MainWindow mainWindow)
        {
            var localSettings = WpfDependencyContainer.Instance.LocalSettings;
            var isMainWindowVisible = localSettings.IsMainWindowVisible.CurrentValue;
            var mainWindowState = localSettings.MainWindowState.CurrentValue;

            if (isMainWindowVisible)
                mainWindow.Show();
            else
                mainWindow.ActivateHidden(mainWindowState);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            WpfDependencyContainer.Instance?.Log.Dispose();
            WpfDependencyContainer.Instance?.IdleDetectionService.Dispose();
        }

        private static IRoutableViewModel getMostAccessibleViewModel(DependencyContainer dependencyContainer, MainWindow mainWindow)
        {
            var accessLevel = dependencyContainer.InteractorFactory.User.GetAccessLevel().Execute();
            if (accessLevel == AccessLevel.LoggedIn)
            {
                // Waits for the saved-token login to finish before the main view is loaded.
                dependencyContainer.UserAccessManager.LoginWithSavedCredentials().Wait();
                return mainWindow.ViewModel.Load<MainViewModel>();
            }
            else
            {
                return mainWindow.ViewModel.Load<LoginViewModel>();
            }
        }

        [Conditional("USE_ANALYTICS")]
        private void setupAnalytics()
        {
            const string wpfSentryDsn = "<SENTRY_DSN>";
            // Until a release fills in its DSN, Sentry stays off (it refuses the placeholder).
            if (!Uri.IsWellFormedUriString(wpfSentryDsn, UriKind.Absolute))
                return;
            SentrySdk.Init(SentrySettings.GetSentryOptions(wpfSentryDsn));
        }

        private void bringOnTopMainWindow()
        {
            // Arguments can arrive before any MainWindow has been set, and are then ignored.
            if(MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            mainWindow.BringOnTop();
        }
    }
}
