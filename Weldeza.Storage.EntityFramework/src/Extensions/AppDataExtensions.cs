/*
 * Looks up a single app data row by its key and returns null when no row matches.
 */
using System.Linq;
using AppDataKey = Weldeza.Shared.Models.AppDataKey;
using Weldeza.Storage.EntityFramework.Entities;


namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class AppDataExtensions
    {
        public static AppData WithKey(this IQueryable<AppData> appData, AppDataKey key)
        {
            // The key is turned into its string form first, because the stored Key column holds
            // strings.
            var stringKey = key.ToString();
            return appData.FirstOrDefault(cd => cd.Key == stringKey);
        }
    }
}
