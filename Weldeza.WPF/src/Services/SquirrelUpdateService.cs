/*
 * Checks for, downloads and applies application updates through Squirrel, and handles Squirrel's
 * install, update and uninstall hooks at process start. CheckForUpdates pushes a request into a
 * subject. The constructor's pipeline pairs each request with the latest sync progress, runs an
 * update attempt, and maps the release it returns to UpdateAvailable or NoUpdatesAvailable.
 * Intermediate checking and download statuses travel through a second subject merged into the same
 * status stream. StartPeriodicUpdateChecks calls CheckForUpdates on a timer whose period depends
 * on the auto-install setting.
 */
using NuGet;
using Squirrel;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.Settings;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.Services
{
    using Resources = Weldeza.Shared.Resources;

    public class SquirrelUpdateService : IUpdateService
    {
        /// <summary>
        /// The lower-cased release channel name is appended to this base to choose the feed for
        /// checks. The startup hooks always append the stable channel instead.
        /// </summary>
        private const string baseUpdateUrl = "https://updates.example/track/desktop/downloads/windows";

        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly IPathProvider pathProvider;
        private readonly ILocalSettings localSettings;
        private readonly Weldeza.Shared.ReleaseChannel releaseChannel;
        /// <summary>
        /// Each value pushed here asks the constructor's pipeline for one update attempt.
        /// </summary>
        private readonly Subject<Unit> initiateUpdateCheck = new Subject<Unit>();
        /// <summary>
        /// Handed to updateApp so the checking and in-progress statuses reach UpdateStatus before
        /// the final result is known.
        /// </summary>
        private readonly Subject<UpdateCheckStatus> progressSubject = new Subject<UpdateCheckStatus>();

        public SquirrelUpdateService(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IPathProvider pathProvider,
            ILocalSettings localSettings,
            ISyncManager syncManager,
            Weldeza.Shared.ReleaseChannel releaseChannel)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.pathProvider = pathProvider;
            this.localSettings = localSettings;
            this.releaseChannel = releaseChannel;

            // WithLatestFrom lets a request through only after sync progress has emitted at least
            // once; earlier requests are dropped. The attempt's result is null when there is
            // nothing to report, which becomes NoUpdatesAvailable. Consecutive equal statuses from
            // either source are collapsed.
            UpdateStatus = Observable
                .Merge(
                    initiateUpdateCheck
                        .WithLatestFrom(syncManager.ProgressObservable, (_, syncProgress) => syncProgress)
                        .Switch(syncProgress => Observable.FromAsync(() => updateApp(progressSubject, syncProgress)))
                        .Select(releaseEntry => releaseEntry != null
                            ? UpdateCheckStatus.UpdateAvailable(releaseEntry.Version.ToString())
                            : UpdateCheckStatus.NoUpdatesAvailable)
                        .StartWith(UpdateCheckStatus.NoUpdatesAvailable),
                    progressSubject)
                .DistinctUntilChanged()
                .ShareReplay(1);

            // Subscribing here keeps the pipeline attached to its subjects, so a CheckForUpdates
            // call starts an attempt even when nothing else observes UpdateStatus.
            UpdateStatus.Subscribe();
        }

        public bool IsUpdateCheckEnabled => true;
        
        public IObservable<UpdateCheckStatus> UpdateStatus { get; }

        /// <summary>
        /// Each change of the auto-install setting replaces the timer: every 4 hours when enabled,
        /// every 12 when disabled. Switch disposes the old timer. Checks run only while the
        /// returned observable is subscribed.
        /// </summary>
        public IObservable<Unit> StartPeriodicUpdateChecks()
            => interactorFactory.LocalSettings.ObserveInstallUpdatesAutomaticallySettings().Execute()
                .Select(autoUpdateEnabled =>
                    Observable.Interval(autoUpdateEnabled ? TimeSpan.FromHours(4) : TimeSpan.FromHours(12))
                        .StartImmediately()
                        .SelectUnit()
                        .Do(_ => CheckForUpdates())
                )
                .Switch();

        public void CheckForUpdates()
            => initiateUpdateCheck.OnNext(Unit.Default);

        /// <summary>
        /// Restarts with no arguments, unlike the automatic restart in updateApp, which passes
        /// "autostart".
        /// </summary>
        public void RestartAndUpdate()
            => UpdateManager.RestartApp(pathProvider.ExecutableFileName);

        private IUpdateManager createUpdateManager()
            => new UpdateManager(baseUpdateUrl + "/" + releaseChannel.ToString().ToLower());

        [DllImport("shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID", SetLastError = true)]
        private static extern void SetCurrentProcessExplicitAppUserModelID(
            [MarshalAs(UnmanagedType.LPWStr)] string appId);

        private static void setAppUserModelId()
        {
            //This is done to make sure the notifications get associated with our custom application icon
            try
            {
                SetCurrentProcessExplicitAppUserModelID("com.squirrel.WelviLor.WelviLor");
            }
            catch
            {
                // The windows API that this calls might be unavailable (Windows 7).
                // We ignore this exception, since this call is optional for us anyway.
            }
        }
        
        // Squirrel will install to AppData/Local/name_of_the_application/
        [System.Diagnostics.Conditional("USE_SQUIRREL")]
        internal static void InitializeSquirrelBasedApp(IPathProvider pathProvider)
        {
            setAppUserModelId();

            try
            {
                // The install, update and uninstall hooks always use the stable feed, regardless
                // of the configured release channel.
                const string baseUrl = baseUpdateUrl + "/stable";

                using var updateManager = new UpdateManager(baseUrl);
                var exeFileName = pathProvider.ExecutableFileName;

                // Any exception from the manager or from one of these callbacks is swallowed
                // below, so a failed hook never stops the app from starting.
                SquirrelAwareApp.HandleEvents(
                    onInitialInstall: _ => onInitialInstall(updateManager, exeFileName, pathProvider),
                    onAppUpdate: _ => onAppUpdate(pathProvider),
                    onAppUninstall: _ => onAppUninstall(updateManager, exeFileName, pathProvider)
                );
            }
            catch
            {
            }
        }

        private static void onInitialInstall(UpdateManager updateManager, string exeFileName, IPathProvider pathProvider)
        {
            // Adds Start Menu and Desktop shortcuts, then registers the app to launch at login.
            updateManager.CreateShortcutsForExecutable(exeFileName, ShortcutLocation.StartMenu | ShortcutLocation.Desktop, false);

            RegistryService.SaveLaunchOnStartupRegistry(true, pathProvider);
        }

        private static void onAppUninstall(UpdateManager updateManager, string exeFileName, IPathProvider pathProvider)
        {
            updateManager.RemoveShortcutsForExecutable(exeFileName, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);

            RegistryService.SaveLaunchOnStartupRegistry(false, pathProvider);

            // Yes keeps the local data. Any other answer deletes the whole local app data
            // directory.
            var shouldRetainAppData = MessageBox.Show(Resources.RetainAppDataMessage, Resources.RetainAppDataTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            if (shouldRetainAppData) return;
            
            removeAppData(pathProvider.LocalAppDataDirectory);
        }
        
        private static void onAppUpdate(IPathProvider pathProvider)
        {
            RegistryService.UpdateLaunchOnStartupRegistryKeyIfNecessary(pathProvider);
        }

        /// <summary>
        /// A new manager is created for every attempt and disposed when the attempt finishes,
        /// whether it returns or throws.
        /// </summary>
        private async Task<ReleaseEntry> updateApp(IObserver<UpdateCheckStatus> progress, SyncProgress syncProgress)
        {
            var updateManager = createUpdateManager();

            try
            {
                return await updateApp(updateManager, progress, syncProgress);
            }
            finally
            {
                updateManager?.Dispose();
            }
        }

        private async Task<ReleaseEntry> updateApp(
            IUpdateManager updateManager, IObserver<UpdateCheckStatus> progress, SyncProgress syncProgress)
        {
            // One full pass: report checking, query the feed, report the highest pending version,
            // download, apply, then refresh the uninstaller registry entry. This runs even when
            // the list of releases to apply is empty.
            async Task<UpdateInfo> applyUpdates(bool ignoreDeltaUpdates)
            {
                progress.OnNext(UpdateCheckStatus.CheckingForUpdates);

                var updateInfo = await updateManager.CheckForUpdate(ignoreDeltaUpdates);
                // With pending 1.2.0 and 1.3.0 this gives "1.3.0". With nothing pending it is
                // null, so InProgress receives an empty string.
                var updateAvailableString = updateInfo.ReleasesToApply.Any()
                    ? updateInfo.ReleasesToApply.Select(x => x.Version).Max()?.ToString()
                    : null;

                progress.OnNext(UpdateCheckStatus.InProgress(updateAvailableString ?? ""));

                await updateManager.DownloadReleases(updateInfo.ReleasesToApply);

                await updateManager.ApplyReleases(updateInfo);
                await updateManager.CreateUninstallerRegistryEntry();
                return updateInfo;
            }

            UpdateInfo updateInfo = null;

            try
            {
                // The first pass allows delta packages. If anything in it throws, the whole pass
                // is repeated with full packages only. A second failure is sent to analytics and
                // leaves updateInfo null, which returns null.
                updateInfo = await applyUpdates(false);
            }
            catch
            {
                try
                {
                    updateInfo = await applyUpdates(true);
                }
                catch (Exception ex)
                {
                    analyticsService.Track(ex);
                }
            }

            // Runs after success and after failure alike; any error during the delete is ignored.
            deleteTheCreatedumpExeFile();

            if (updateInfo == null)
                return null;

            // If releases were just applied, the highest of them is returned and the constructor
            // reports it as UpdateAvailable.
            if (updateInfo.ReleasesToApply.Any())
                return updateInfo.ReleasesToApply.MaxBy(x => x.Version);

            // With nothing new applied, an installed version newer than the running assembly means
            // an earlier update is waiting for a restart.
            bool pendingRestart = isPendingRestart(updateInfo);
            // The restart happens automatically only when an update is pending, auto-install is
            // on, the main window is hidden and no sync is running. Otherwise the installed
            // version is returned, so UpdateStatus reports it as available.
            if (isAutoUpdateRestartAllowed(pendingRestart, syncProgress))
                UpdateManager.RestartApp(pathProvider.ExecutableFileName, "autostart");

            return pendingRestart ? updateInfo.CurrentlyInstalledVersion : null;
        }

        private void deleteTheCreatedumpExeFile()
        {
            try
            {
                string createDumpCurrentExePath = System.IO.Path.Combine(pathProvider.CurrentDirectoryPath, "createdump.exe");
                if (System.IO.File.Exists(createDumpCurrentExePath))
                {
                    System.IO.File.Delete(createDumpCurrentExePath);
                }
            }
            catch
            {
                // don't care
            }
        }

        private bool isAutoUpdateRestartAllowed(bool isPendingRestart, SyncProgress syncProgress)
            => isPendingRestart
               && localSettings.InstallUpdatesAutomatically.CurrentValue
               && !localSettings.IsMainWindowVisible.CurrentValue
               && syncProgress != SyncProgress.Syncing;

        /// <summary>
        /// For example, installed 1.5.0 while the assembly reports 1.4.2 gives true. A missing
        /// installed version or a missing assembly version gives false.
        /// </summary>
        private static bool isPendingRestart(UpdateInfo updateInfo)
        {
            var updatedVersion = updateInfo.CurrentlyInstalledVersion;
            if (updatedVersion == null) return false;

            string currentVersionString = AssemblyInfoReader.SemanticVersion;
            if (currentVersionString is null)
                return false;

            var currentVersion = SemanticVersion.Parse(currentVersionString);
            return updatedVersion.Version > currentVersion;
        }

        private static void removeAppData(string localAppDataDirectory)
        {
            // Don't want to crash the app because it failed to clean up the local app data
            try
            {
                if (!System.IO.Directory.Exists(localAppDataDirectory))
                    return;

                // Without this step, the recursive delete can hit files the log still holds. The
                // catch would then leave the directory in place.
                WpfDependencyContainer.Instance?.Log.Dispose(); // Release open file streams
                System.IO.Directory.Delete(localAppDataDirectory, true);
            }
            catch
            {
            }

        }
    }
}
