/*
 * Local settings, each exposed as its own ISettingsStorage instance. They cover proxy, several
 * window states, the last opened tab, seen news, memory usage figures, various bool flags, time
 * tracking intent and setup item state. Each property has its own type T, so callers save and
 * observe each setting through its own property.
 */
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings
{
    public interface ILocalSettings
    {
        ISettingsStorage<Shared.Models.Settings.ProxySettings> Proxy { get; }
        ISettingsStorage<int> LastOpenedTab { get; }
        ISettingsStorage<Shared.Models.Settings.WindowStateSettings> MiniTimerWindowState { get; }
        ISettingsStorage<Shared.Models.Settings.WindowStateSettings> MainWindowState { get; }
        ISettingsStorage<Shared.Models.Settings.WindowStateSettings> PreferencesWindowState { get; }
        ISettingsStorage<Shared.Models.Settings.SeenNewsSettings> SeenNews { get; }
        ISettingsStorage<int> UptimeDurationInHours { get; }
        ISettingsStorage<Shared.Models.Settings.WindowStateSettings> IdleNotificationWindowState { get; }
        ISettingsStorage<bool> IsMainWindowVisible { get; }
        ISettingsStorage<bool> AppsMenuHasBeenVisited { get; }
        /// <summary>
        /// Average, peak and count are three separate int settings rather than one combined value.
        /// </summary>
        ISettingsStorage<int> AverageMemoryUsage { get; }
        ISettingsStorage<int> PeakMemoryUsage { get; }
        ISettingsStorage<int> MemoryUsageCount { get; }
        ISettingsStorage<bool> ShowPomodoroAutotrackingDisclaimer { get; }
        ISettingsStorage<bool> InstallUpdatesAutomatically { get; }
        ISettingsStorage<TimeTrackingIntent> TimeTrackingIntent { get; }
        ISettingsStorage<Shared.Models.Settings.SetupItemsStateSettings> SetupItemsState { get; }
    }
}
