/*
 * Keeps the current user's Run registry entry, which starts the application at sign-in, in line
 * with the launch-on-startup setting, and reads one accessibility setting.
 * getLaunchOnStartupRegistryValue does the reads. updateLaunchOnStartupRegistryKey does the
 * writes: it either stores the quoted executable path followed by an autostart argument or deletes
 * the value. LaunchOnStartup and both write paths run their registry work through
 * handleRegistryRelatedErrors, which turns security and access-denied exceptions into a default
 * result.
 */
using System;
using System.Security;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Microsoft.Win32;

namespace Weldeza.Core.Desktop.UI.Services.Win32
{
    public static class RegistryService
    {
        private const string startupAppsRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// If reading is denied, this gives false, the default for bool.
        /// </summary>
        public static bool LaunchOnStartup => handleRegistryRelatedErrors(getLaunchOnStartupRegistry);

        public static void UpdateLaunchOnStartupRegistryKeyIfNecessary(IPathProvider pathProvider)
        {
            // Only an existing entry is rewritten. No value means launch on startup is off, and it
            // stays off. A value that already ends in "autostart" has the current format. Any
            // other value, for example a bare quoted path, is replaced with the current executable
            // path plus the argument.
            var launchOnStartupRegistryValue = getLaunchOnStartupRegistryValue();
            if (launchOnStartupRegistryValue == null)
                return;

            if (launchOnStartupRegistryValue.EndsWith("autostart"))
                return;

            handleRegistryRelatedErrors(() => updateLaunchOnStartupRegistryKey(launchOnStartup: true, pathProvider));
        }

        public static void SaveLaunchOnStartupRegistry(bool launchOnStartup, IPathProvider pathProvider)
            => handleRegistryRelatedErrors(() => saveLaunchOnStartupRegistry(launchOnStartup, pathProvider));

        public static bool IsAutoHideScrollbarsOn()
        {
            // GetValue returns the supplied null when the key or value is missing. Only an integer
            // equal to 1 counts as on, so a missing value or any other type gives false.
            object value = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Accessibility", "DynamicScrollbars", null);
            return value is int intValue && intValue == 1;
        }

        private static string getLaunchOnStartupRegistryValue()
        {
            var key = Registry.CurrentUser.OpenSubKey(startupAppsRegistryPath);
            return key?.GetValue("WeldezaTrack")?.ToString();
        }
        
        /// <summary>
        /// Only the presence of the value counts here, not its content.
        /// </summary>
        private static bool getLaunchOnStartupRegistry() => getLaunchOnStartupRegistryValue() != null;

        private static void saveLaunchOnStartupRegistry(bool launchOnStartup, IPathProvider pathProvider)
        {
            // Returning early when the state already matches also means DeleteValue is never
            // called for a value that does not exist, which would throw.
            if (getLaunchOnStartupRegistry() == launchOnStartup)
                return;

            updateLaunchOnStartupRegistryKey(launchOnStartup, pathProvider);
        }

        private static void updateLaunchOnStartupRegistryKey(bool launchOnStartup, IPathProvider pathProvider)
        {
            // The key is opened writable, and CreateSubKey is the fallback when the Run key does
            // not exist yet.
            using (var key = Registry.CurrentUser.OpenSubKey(startupAppsRegistryPath, true)
                             ?? Registry.CurrentUser.CreateSubKey(startupAppsRegistryPath))
            {
                if (key is null)
                {
                    throw new ApplicationException($"Failed to open or create current user registry key: {startupAppsRegistryPath}");
                }

                if (launchOnStartup)
                {
                    var appDir = pathProvider.ApplicationExecutablePath;
                    // For a path C:\App\app.exe this stores "C:\App\app.exe" autostart, which is
                    // the suffix that UpdateLaunchOnStartupRegistryKeyIfNecessary tests for.
                    key.SetValue("WeldezaTrack", $"\"{appDir}\" autostart");
                }
                else
                {
                    key.DeleteValue("WeldezaTrack");
                }
            }
        }
        
        private static void handleRegistryRelatedErrors(Action action)
        {
            // Wraps the Action so it can use the generic overload; the true result is discarded.
            handleRegistryRelatedErrors(() =>
            {
                action();
                return true;
            });
        }

        private static T handleRegistryRelatedErrors<T>(Func<T> func, T defaultValue = default)
        {
            try
            {
                return func();
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException)
            {
                return defaultValue;
            }
        }
    }
}
