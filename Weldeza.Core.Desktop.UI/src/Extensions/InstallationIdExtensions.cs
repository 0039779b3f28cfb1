/*
 * Returns the desktop installation id from app data storage. The first time no value is stored, it
 * creates a new GUID string, saves it and returns it.
 */
using System;
using Weldeza.Shared.Models;
using Weldeza.Storage;

namespace Weldeza.Core.Desktop.UI.Extensions
{
    static class InstallationIdExtensions
    {
        public static string EnsureInstallationIdInitialized(this IAppDataSource source)
        {
            // A missing entry and an entry with a null Value both count as absent.
            var context = source.Get(AppDataKey.DesktopId)?.Value;
            if (context is null)
            {
                // Default Guid formatting gives the 36-character hyphenated form.
                context = Guid.NewGuid().ToString();
                source.Set(AppDataKey.DesktopId, context);
            }

            return context;
        }
    }
}
