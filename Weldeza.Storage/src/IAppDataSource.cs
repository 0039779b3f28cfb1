/*
 * Contract for AppData entries keyed by AppDataKey: get, set, remove and observe each key, and
 * clear a user settings cache.
 */
using System;
using Weldeza.Shared.Models;

namespace Weldeza.Storage
{
    public interface IAppDataSource
    {
        void Set(AppDataKey key, string value);
        void Set(AppData data);
        void Remove(AppDataKey key);
        AppData Get(AppDataKey key);
        IObservable<AppData> Observe(AppDataKey key);
        void ClearUserSettingsCache();
    }
}
