/*
 * Adapts a single IAppDataSource key into a typed observable and a typed setter. Observe runs each
 * AppData emitted for the key through convert with Rx Select. PropertySetter returns a closure
 * that wraps the new value with AppData.From and passes it to Set. PrepareObservableAndSetter
 * returns both for the same key.
 */
using System;
using System.Reactive.Linq;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings
{
    public static class AppDataSourceExtensions
    {
        public static IObservable<T> Observe<T>(this IAppDataSource appDataSource, AppDataKey appDataKey, Func<AppData, T> convert)
            => appDataSource.Observe(appDataKey).Select(convert);

        public static Action<T> PropertySetter<T>(this IAppDataSource appDataSource, AppDataKey appDataKey)
            => (newValue) => appDataSource.Set(AppData.From(appDataKey, newValue));

        public static (IObservable<T> observable, Action<T> setter) PrepareObservableAndSetter<T>(
            this IAppDataSource appDataSource,
            AppDataKey appDataKey,
            Func<AppData, T> convert)
                => (
                    appDataSource.Observe(appDataKey, convert),
                    appDataSource.PropertySetter<T>(appDataKey)
                );
    }
}
