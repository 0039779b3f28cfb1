// Stand-in for Squirrel's UpdateManager and the types its callers use (package not served here).
// A plain stand-in installer: it reads no update feed, always reports that no update is
// available, and installs, downloads and creates nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1 << 0,
        Desktop = 1 << 1
    }

    public class ReleaseEntry
    {
        public SemanticVersion Version { get; init; }
    }

    public class UpdateInfo
    {
        public ReleaseEntry CurrentlyInstalledVersion { get; init; }

        public List<ReleaseEntry> ReleasesToApply { get; init; } = new();
    }

    public interface IUpdateManager : IDisposable
    {
        Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false);

        Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload);

        Task<string> ApplyReleases(UpdateInfo updateInfo);

        Task CreateUninstallerRegistryEntry();
    }

    public class UpdateManager : IUpdateManager
    {
        /// <summary>
        /// The stand-in never reads the feed at urlOrPath.
        /// </summary>
        public UpdateManager(string urlOrPath)
        {
        }

        /// <summary>
        /// Always "no release to apply, no installed version known".
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false) => Task.FromResult(new UpdateInfo());

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload) => Task.CompletedTask;

        /// <summary>
        /// Nothing is applied; the app stays in the folder it runs from, which is returned.
        /// </summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo) => Task.FromResult(AppContext.BaseDirectory);

        public Task CreateUninstallerRegistryEntry() => Task.CompletedTask;

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly)
        {
            // No install, so no shortcuts.
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            // No install, so no shortcuts.
        }

        /// <summary>
        /// Starts the executable (a name is taken from the app's folder, by default this app's own)
        /// and ends this process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            var executable = Path.Combine(AppContext.BaseDirectory, exeToStart ?? Path.GetFileName(Environment.ProcessPath));
            Process.Start(new ProcessStartInfo(executable, arguments ?? "") { UseShellExecute = false });
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the hook for the "--squirrel-install/updated/uninstall VERSION" command line an
        /// installer starts the app with, then exits; any other command line returns at once (with
        /// no installer here, that is every run).
        /// </summary>
        public static void HandleEvents(
            Action<SemanticVersion> onInitialInstall = null,
            Action<SemanticVersion> onAppUpdate = null,
            Action<SemanticVersion> onAppUninstall = null)
        {
            var args = Environment.GetCommandLineArgs();
            if (args.Length < 3)
                return;

            var hook = args[1] switch
            {
                "--squirrel-install" => onInitialInstall,
                "--squirrel-updated" => onAppUpdate,
                "--squirrel-uninstall" => onAppUninstall,
                _ => null
            };
            if (hook is null)
                return;

            hook(SemanticVersion.Parse(args[2]));
            Environment.Exit(0);
        }
    }
}
