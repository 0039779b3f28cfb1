/*
 * Settings storage backed by one AppData key, where a missing entry maps to the default value.
 * CurrentValue reads the data source on every access. Changes come from the observable and setter
 * that PrepareObservableAndSetter builds for the key.
 */
using System;
using System.Reactive.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings.Base
{
    public class SingleSettingStorage<T> : ISettingsStorage<T>
    {
        private readonly IAppDataSource appDataSource;
        private readonly T defaultValue;
        private readonly AppDataKey key;
        private readonly Func<AppData, T> getValueFromAppData;
        private readonly Action<T> setValue;

        public IObservable<T> ValueChanged { get; }

        public T CurrentValue => appDataSource.Get(key).Apply(getValueFromAppData) ?? defaultValue;

        public SingleSettingStorage(IAppDataSource appDataSource, T defaultValue, AppDataKey key, Func<AppData, T> getValue)
        {
            this.appDataSource = appDataSource;
            this.defaultValue = defaultValue;
            this.key = key;

            getValueFromAppData = appData => appData == null ? defaultValue : getValue(appData);
            var (observable, setter) = appDataSource.PrepareObservableAndSetter(key, getValueFromAppData);

            // Skip(1) drops the first emission of the observable, so ValueChanged carries only the
            // emissions after it.
            ValueChanged = observable.Skip(1);
            setValue = setter;
        }

        /// <summary>
        /// Defer reads CurrentValue each time someone subscribes, not when this method is called.
        /// </summary>
        public IObservable<T> ValueObservable()
            => Observable.Defer(() => ValueChanged.StartWith(CurrentValue));

        public void Save(T settings) =>
            setValue(settings);
    }
}
