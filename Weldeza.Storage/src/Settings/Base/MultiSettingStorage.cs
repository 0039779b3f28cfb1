/*
 * Settings storage whose single value T is spread over several AppData keys. The constructor
 * observes every key, merges their latest entries through combineIndividualSettings, and feeds the
 * result into a BehaviorSubject that starts at the default value. Save splits T back into entries
 * and writes each one. Those writes return through the same pipeline, and only then does
 * CurrentValue change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings.Base
{
    public class MultiSettingStorage<T> : ISettingsStorage<T>
    {
        private readonly IAppDataSource appDataSource;
        private readonly Func<T, IList<AppData>> deconstructIntoIndividualSettings;
        private readonly BehaviorSubject<T> settingsSubject;

        public IObservable<T> ValueChanged { get; }

        public T CurrentValue => settingsSubject.Value;

        public IObservable<T> ValueObservable() => settingsSubject.AsObservable();

        public MultiSettingStorage(
            IAppDataSource appDataSource,
            T defaultValue,
            IEnumerable<AppDataKey> individualSettingKeys,
            Func<IList<AppData>, T> combineIndividualSettings,
            Func<T, IList<AppData>> deconstructIntoIndividualSettings)
        {
            this.appDataSource = appDataSource;
            this.deconstructIntoIndividualSettings = deconstructIntoIndividualSettings;

            settingsSubject = new BehaviorSubject<T>(defaultValue);

            ValueChanged = settingsSubject.Skip(1);

            // CombineLatest emits only after the observable of every key has emitted at least
            // once. DistinctUntilChanged then drops any combined value equal to the previous one.
            individualSettingKeys
                .Select(appDataSource.Observe)
                .CombineLatest(combineIndividualSettings)
                .DistinctUntilChanged()
                .Subscribe(settingsSubject);
        }

        public void Save(T settings) =>
            deconstructIntoIndividualSettings(settings).ForEach(appDataSource.Set);
    }
}
