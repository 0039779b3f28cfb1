/*
 * Keeps one boolean new-user flag in app data through a settings storage, and exposes its value as
 * an observable that the save methods write to.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings
{
    public class OnboardingStorage : IOnboardingStorage
    {
        private readonly ISettingsStorage<bool> storage;

        public IObservable<bool> IsNewUser { get; }

        public OnboardingStorage(IAppDataSource appDataSource)
        {
            storage = SettingsStorageFactory.Create(appDataSource, false, AppDataKey.IsNewUser, appData => appData.AsBool());
            IsNewUser = storage.ValueObservable();
        }

        public void SetIsNewUser(bool isNew)
            => storage.Save(isNew);

        /// <summary>
        /// Reset writes false, the same as SetIsNewUser(false), so it does not remove the stored
        /// entry.
        /// </summary>
        public void Reset()
            => storage.Save(false);
    }
}
