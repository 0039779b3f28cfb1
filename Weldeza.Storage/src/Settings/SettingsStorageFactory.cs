using System;
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Storage.Settings.Base;

namespace Weldeza.Storage.Settings
{
    /// <summary>
    /// Builds setting storages: one key per value, or several keys that each hold one part of the
    /// value (read with its getter, parsed with its converter, put together by the combiner). A
    /// part whose key is not stored takes the default value's part.
    /// </summary>
    public static class SettingsStorageFactory
    {
        public static ISettingsStorage<T> Create<T>(
            IAppDataSource appDataSource, T defaultValue, AppDataKey key, Func<AppData, T> getValue)
            => new SingleSettingStorage<T>(appDataSource, defaultValue, key, getValue);

        public static ISettingsStorage<T> Create<T, T1, T2, T3>(
            IAppDataSource appDataSource, T defaultValue,
            AppDataKey key1, Func<T, T1> get1, Func<AppData, T1> convert1,
            AppDataKey key2, Func<T, T2> get2, Func<AppData, T2> convert2,
            AppDataKey key3, Func<T, T3> get3, Func<AppData, T3> convert3,
            Func<T1, T2, T3, T> combine)
            => create(appDataSource, defaultValue,
                [part(defaultValue, key1, get1, convert1), part(defaultValue, key2, get2, convert2), part(defaultValue, key3, get3, convert3)],
                v => combine((T1)v[0], (T2)v[1], (T3)v[2]));

        public static ISettingsStorage<T> Create<T, T1, T2, T3, T4, T5, T6>(
            IAppDataSource appDataSource, T defaultValue,
            AppDataKey key1, Func<T, T1> get1, Func<AppData, T1> convert1,
            AppDataKey key2, Func<T, T2> get2, Func<AppData, T2> convert2,
            AppDataKey key3, Func<T, T3> get3, Func<AppData, T3> convert3,
            AppDataKey key4, Func<T, T4> get4, Func<AppData, T4> convert4,
            AppDataKey key5, Func<T, T5> get5, Func<AppData, T5> convert5,
            AppDataKey key6, Func<T, T6> get6, Func<AppData, T6> convert6,
            Func<T1, T2, T3, T4, T5, T6, T> combine)
            => create(appDataSource, defaultValue,
                [part(defaultValue, key1, get1, convert1), part(defaultValue, key2, get2, convert2), part(defaultValue, key3, get3, convert3),
                 part(defaultValue, key4, get4, convert4), part(defaultValue, key5, get5, convert5), part(defaultValue, key6, get6, convert6)],
                v => combine((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3], (T5)v[4], (T6)v[5]));

        private record Part<T>(AppDataKey Key, Func<T, object> Get, Func<AppData, object> Convert);

        private static Part<T> part<T, TPart>(T defaultValue, AppDataKey key, Func<T, TPart> get, Func<AppData, TPart> convert)
            => new(key, value => get(value), appData => appData == null ? get(defaultValue) : convert(appData));

        private static ISettingsStorage<T> create<T>(IAppDataSource appDataSource, T defaultValue, Part<T>[] parts, Func<object[], T> combine)
            => new MultiSettingStorage<T>(
                appDataSource,
                defaultValue,
                parts.Select(p => p.Key),
                appData => combine(parts.Select((p, i) => p.Convert(appData[i])).ToArray()),
                value => parts.Select(p => AppData.From(p.Key, p.Get(value))).ToList());
    }
}
