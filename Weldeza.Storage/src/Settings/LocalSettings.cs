/*
 * Exposes each application setting as an ISettingsStorage built over one shared IAppDataSource.
 * The constructor keeps the source, then calls one private factory method per property. Each
 * factory passes SettingsStorageFactory.Create a starting value, the AppDataKey the setting is
 * kept under, and a converter that turns the raw AppData back into the typed value. Most settings
 * map to a single key, but the proxy setting is assembled from six. All properties are get-only,
 * so the set of storages is fixed once construction ends.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Storage.Settings
{
    public class LocalSettings : ILocalSettings
    {
        private readonly IAppDataSource appDataSource;

        public LocalSettings(IAppDataSource appDataSource)
        {
            // This assignment must come before the create calls below, because each factory method
            // reads appDataSource; if it ran later, every SettingsStorageFactory.Create call would
            // receive null.
            this.appDataSource = appDataSource;

            Proxy = createProxySettingsStorage();
            LastOpenedTab = createLastOpenedTabSettingsStorage();
            MiniTimerWindowState = createMiniTimerWindowStateStorage();
            MainWindowState = createMainWindowStateStorage();
            PreferencesWindowState = createPreferencesWindowStateStorage();
            SeenNews = createSeenNewsStorage();
            UptimeDurationInHours = createUptimeDurationSettingsStorage();
            IdleNotificationWindowState = createIdleNotificationStateStorage();
            IsMainWindowVisible = createIsMainWindowVisibleStorage();
            AppsMenuHasBeenVisited = createAppsMenuHasBeenVisitedStorage();
            AverageMemoryUsage = createAverageMemoryUsageStorage();
            PeakMemoryUsage = createPeakMemoryUsageStorage();
            MemoryUsageCount = createMemoryUsageCountStorage();
            ShowPomodoroAutotrackingDisclaimer = createShowPomodoroAutotrackingDisclaimerStorage();
            InstallUpdatesAutomatically = createInstallUpdatesAutomaticallyStorage();
            TimeTrackingIntent = createTimeTrackingIntentStorage();
            SetupItemsState = createSetupItemsStateStorage();
        }

        public ISettingsStorage<ProxySettings> Proxy { get; }

        public ISettingsStorage<int> LastOpenedTab { get; }

        public ISettingsStorage<WindowStateSettings> MiniTimerWindowState { get; }

        public ISettingsStorage<WindowStateSettings> MainWindowState { get; }

        public ISettingsStorage<WindowStateSettings> PreferencesWindowState { get; }

        public ISettingsStorage<SeenNewsSettings> SeenNews { get; }

        public ISettingsStorage<int> UptimeDurationInHours { get; }

        public ISettingsStorage<WindowStateSettings> IdleNotificationWindowState { get; }

        public ISettingsStorage<bool> IsMainWindowVisible { get; }

        public ISettingsStorage<bool> AppsMenuHasBeenVisited { get; }

        public ISettingsStorage<int> AverageMemoryUsage { get; }

        public ISettingsStorage<int> PeakMemoryUsage { get; }

        public ISettingsStorage<int> MemoryUsageCount { get; }

        public ISettingsStorage<bool> ShowPomodoroAutotrackingDisclaimer { get; }

        public ISettingsStorage<bool> InstallUpdatesAutomatically { get; }

        public ISettingsStorage<TimeTrackingIntent> TimeTrackingIntent { get; }

        public ISettingsStorage<SetupItemsStateSettings> SetupItemsState { get; }

        /// <summary>
        /// Splits ProxySettings across six AppDataKeys. Each key is paired with a getter that pulls
        /// its part out of a ProxySettings and a converter that reads that part back from AppData.
        /// The final lambda rebuilds the object from the six converted parts, taken in the same
        /// order as the keys. The host, user name and password converters turn a null Value into an
        /// empty string, so they never hand null to ProxyCredentials; port is read with AsInt and
        /// method with AsEnum.
        /// </summary>
        private ISettingsStorage<ProxySettings> createProxySettingsStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                ProxySettings.Default,
                AppDataKey.ProxyMethod,
                proxy => proxy.Method,
                appData => appData.AsEnum<ProxyMethod>(),
                AppDataKey.ProxyHost,
                proxy => proxy.Credentials.Host,
                appData => appData.Value ?? "",
                AppDataKey.ProxyPort,
                proxy => proxy.Credentials.Port,
                appData => appData.AsInt(),
                AppDataKey.ProxyUserName,
                proxy => proxy.Credentials.UserName,
                appData => appData.Value ?? "",
                AppDataKey.ProxyPassword,
                proxy => proxy.Credentials.Password,
                appData => appData.Value ?? "",
                AppDataKey.IgnoreSSL,
                proxy => proxy.IgnoreSSL,
                appData => appData.AsBool(),
                (method, host, port, userName, password, ignoreSSL)
                    => new ProxySettings(
                        method,
                        new ProxyCredentials(host, port, userName, password),
                        ignoreSSL));

        /// <summary>
        /// The tab index starts at 0 and is read back from its key with AsInt.
        /// </summary>
        private ISettingsStorage<int> createLastOpenedTabSettingsStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                0,
                AppDataKey.LastOpenedTabIndex,
                appData => appData.AsInt());

        /// <summary>
        /// Window state is kept as one raw string and parsed by the WindowStateSettings string
        /// constructor. The same conversion is used by all four window-state storages in this
        /// class, so a change to that string format affects all of them. The key is named
        /// MiniTimerPosition, yet it holds a full WindowStateSettings.
        /// </summary>
        private ISettingsStorage<WindowStateSettings> createMiniTimerWindowStateStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                WindowStateSettings.Default,
                AppDataKey.MiniTimerPosition,
                data => new WindowStateSettings(data.Value));

        /// <summary>
        /// Uses the same string conversion as the mini timer, but under its own key, so each
        /// window's state is stored separately.
        /// </summary>
        private ISettingsStorage<WindowStateSettings> createMainWindowStateStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                WindowStateSettings.Default,
                AppDataKey.MainWindowState,
                data => new WindowStateSettings(data.Value));

        /// <summary>
        /// The preferences window has its own key and uses the shared WindowStateSettings string
        /// parsing.
        /// </summary>
        private ISettingsStorage<WindowStateSettings> createPreferencesWindowStateStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                WindowStateSettings.Default,
                AppDataKey.PreferencesWindowState,
                data => new WindowStateSettings(data.Value));

        /// <summary>
        /// Seen-news data is also rebuilt from the raw Value string, here by the SeenNewsSettings
        /// constructor, and it starts as SeenNewsSettings.Default.
        /// </summary>
        private ISettingsStorage<SeenNewsSettings> createSeenNewsStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                SeenNewsSettings.Default,
                AppDataKey.SeenNews,
                data => new SeenNewsSettings(data.Value));

        /// <summary>
        /// Uptime is stored as a whole int and starts at 0; the read-back goes through AsInt, like
        /// the other int settings.
        /// </summary>
        private ISettingsStorage<int> createUptimeDurationSettingsStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                0,
                AppDataKey.UptimeDuration,
                appData => appData.AsInt());

        /// <summary>
        /// The idle notification window gets a fourth, separate window-state key with the same
        /// parsing as the other three.
        /// </summary>
        private ISettingsStorage<WindowStateSettings> createIdleNotificationStateStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                WindowStateSettings.Default,
                AppDataKey.IdleNotificationWindowState,
                data => new WindowStateSettings(data.Value));

        /// <summary>
        /// This is one of only two boolean settings here whose starting value is true rather than
        /// false.
        /// </summary>
        private ISettingsStorage<bool> createIsMainWindowVisibleStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                true,
                AppDataKey.IsMainWindowVisible,
                appData => appData.AsBool());

        /// <summary>
        /// This flag starts as false; nothing in this class sets it, so changes come only through
        /// the returned storage.
        /// </summary>
        private ISettingsStorage<bool> createAppsMenuHasBeenVisitedStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                false,
                AppDataKey.AppsMenuHasBeenVisited,
                appData => appData.AsBool());

        /// <summary>
        /// Average memory usage, peak memory usage and the usage count are three independent int
        /// keys, each starting at 0. Nothing in this class ties them together, so code that updates
        /// one must keep the others consistent itself.
        /// </summary>
        private ISettingsStorage<int> createAverageMemoryUsageStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                0,
                AppDataKey.AverageMemoryUsage,
                appData => appData.AsInt());

        /// <summary>
        /// The peak value is stored separately from the average and is not compared with it here.
        /// </summary>
        private ISettingsStorage<int> createPeakMemoryUsageStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                0,
                AppDataKey.PeakMemoryUsage,
                appData => appData.AsInt());

        /// <summary>
        /// The count starts at 0 and is converted with AsInt, like the other two memory values.
        /// </summary>
        private ISettingsStorage<int> createMemoryUsageCountStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                0,
                AppDataKey.MemoryUsageCount,
                appData => appData.AsInt());

        /// <summary>
        /// This is the second boolean setting that starts as true.
        /// </summary>
        private ISettingsStorage<bool> createShowPomodoroAutotrackingDisclaimerStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                true,
                AppDataKey.ShowPomodoroAutotrackingDisclaimer,
                appData => appData.AsBool());

        /// <summary>
        /// Automatic update installation starts as false.
        /// </summary>
        private ISettingsStorage<bool> createInstallUpdatesAutomaticallyStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                false,
                AppDataKey.InstallUpdatesAutomatically,
                appData => appData.AsBool());

        /// <summary>
        /// Inside this class the bare name TimeTrackingIntent refers to the property of that name,
        /// so the starting value is written with its namespace to reach the enum's Unknown member.
        /// The generic argument to AsEnum is in a type position, so the short name resolves to the
        /// enum there.
        /// </summary>
        private ISettingsStorage<TimeTrackingIntent> createTimeTrackingIntentStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                Weldeza.Shared.Models.TimeTrackingIntent.Unknown,
                AppDataKey.TimeTrackingIntent,
                appData => appData.AsEnum<TimeTrackingIntent>());

        /// <summary>
        /// The starting value is SetupItemsStateSettings.Initial, not a Default member. Stored data
        /// is rebuilt from the raw Value string by the SetupItemsStateSettings constructor.
        /// </summary>
        private ISettingsStorage<SetupItemsStateSettings> createSetupItemsStateStorage()
            => SettingsStorageFactory.Create(
                appDataSource,
                SetupItemsStateSettings.Initial,
                AppDataKey.SetupItemsStateStorage,
                appData => new SetupItemsStateSettings(appData.Value));
    }
}
