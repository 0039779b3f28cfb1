using System.Collections.Generic;
using Weldeza.Shared.Models;

namespace Weldeza.Storage
{
    /// <summary>
    /// App data that belongs to this installation rather than to the signed-in user, so logging
    /// out keeps it: connection, window and update settings, device statistics, seen news and the
    /// login history.
    /// </summary>
    public static class AppDataPersistence
    {
        public static IEnumerable<AppDataKey> PersistBetweenLogins { get; } = new[]
        {
            AppDataKey.DesktopId,
            AppDataKey.ProxyMethod,
            AppDataKey.ProxyHost,
            AppDataKey.ProxyPort,
            AppDataKey.ProxyUserName,
            AppDataKey.ProxyPassword,
            AppDataKey.IgnoreSSL,
            AppDataKey.OutdatedClient,
            AppDataKey.OutdatedApi,
            AppDataKey.MainWindowState,
            AppDataKey.MiniTimerPosition,
            AppDataKey.PreferencesWindowState,
            AppDataKey.IdleNotificationWindowState,
            AppDataKey.LastNewsCheck,
            AppDataKey.SeenNews,
            AppDataKey.UptimeDuration,
            AppDataKey.AverageMemoryUsage,
            AppDataKey.PeakMemoryUsage,
            AppDataKey.MemoryUsageCount,
            AppDataKey.InstallUpdatesAutomatically,
            AppDataKey.LastEmailUsed,
            AppDataKey.TotalLoginCount,
            AppDataKey.CurrentUserLoginCount,
            AppDataKey.UsersWhoCompletedOnboarding
        };
    }
}
