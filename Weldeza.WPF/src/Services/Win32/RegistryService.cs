/*
 * Reads and writes the per-user Windows startup entry under the current user's Run key. Whether a
 * value exists decides LaunchOnStartup. Saving either writes the quoted executable path followed
 * by "autostart", or deletes the value. Public calls are wrapped in a handler that reports access
 * and security exceptions to Crashes and carries on.
 */
using System;
using System.Security;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;

namespace Weldeza.WPF.Services.Win32
{
    internal static class RegistryService
    {
        private const string startupAppsRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// If reading is denied, this reports the error and returns false instead of throwing.
        /// </summary>
        public static bool LaunchOnStartup => handleRegistryRelatedErrors(getLaunchOnStartupRegistry, false);

        public static void UpdateLaunchOnStartupRegistryKeyIfNecessary(Weldeza.Shared.IPathProvider pathProvider)
        {
            var currentLaunchOnStartupRegistryValue = getLaunchOnStartupRegistryValue();
            if (currentLaunchOnStartupRegistryValue is null) return;
            // An existing value ending in "autostart" already has the current format. An older
            // value without it is rewritten, and a missing value is left missing.
            if (currentLaunchOnStartupRegistryValue.EndsWith("autostart")) return;

            handleRegistryRelatedErrors(() => updateLaunchOnStartupRegistryKey(true, pathProvider));
        }

        public static void SaveLaunchOnStartupRegistry(bool launchOnStartup, Weldeza.Shared.IPathProvider pathProvider)
            => handleRegistryRelatedErrors(() => saveLaunchOnStartupRegistry(launchOnStartup, pathProvider));

        private static string getLaunchOnStartupRegistryValue()
             => Registry.CurrentUser.OpenSubKey(startupAppsRegistryPath)?.GetValue("WelviLor")?.ToString();

        private static bool getLaunchOnStartupRegistry()
            => getLaunchOnStartupRegistryValue() != null;

        private static void saveLaunchOnStartupRegistry(bool launchOnStartup, Weldeza.Shared.IPathProvider pathProvider)
        {
            bool launchOnStartupRegistryKeyAlreadySet = getLaunchOnStartupRegistry();

            // Returns when the value is already in the wanted state. This also keeps DeleteValue
            // from running on a value that does not exist.
            if (launchOnStartupRegistryKeyAlreadySet == launchOnStartup)
                return;

            updateLaunchOnStartupRegistryKey(launchOnStartup, pathProvider);
        }

        private static void updateLaunchOnStartupRegistryKey(bool launchOnStartup, Weldeza.Shared.IPathProvider pathProvider)
        {
            // Opens the key for writing, and creates it only if it is absent.
            using (var registryKey = Registry.CurrentUser.OpenSubKey(startupAppsRegistryPath, true)
                                    ?? Registry.CurrentUser.CreateSubKey(startupAppsRegistryPath))
            {
                if (registryKey is null)
                    throw new ApplicationException(
                        $@"Failed to open or create current user registry key: {startupAppsRegistryPath}");

                if (launchOnStartup)
                {
                    var exePath = pathProvider.ApplicationExecutablePath;
                    // For an executable path P this stores a quoted P, a space, then autostart.
                    // That is the suffix checked by UpdateLaunchOnStartupRegistryKeyIfNecessary.
                    registryKey.SetValue(@"WelviLor", "\"" + exePath + "\" autostart");
                }
                else
                {
                    registryKey.DeleteValue(@"WelviLor");
                }
            }
        }

        private static void handleRegistryRelatedErrors(Action action)
            => handleRegistryRelatedErrors(() =>
            {
                action();
                return true;
            });

        /// <summary>
        /// Only UnauthorizedAccessException and SecurityException are caught and replaced by
        /// defaultValue. Other errors, such as the ApplicationException above, reach the caller.
        /// </summary>
        private static T handleRegistryRelatedErrors<T>(Func<T> func, T defaultValue = default)
        {
            try
            {
                return func();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                Crashes.TrackError(ex);
                return defaultValue;
            }
        }
    }
}
