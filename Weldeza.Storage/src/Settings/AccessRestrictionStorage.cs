/*
 * Stores three access-restriction flags in the app data source, each in its own settings storage:
 * whether the client is outdated, whether the API is outdated, and which API token was rejected.
 * For the two flags, the setters only ever save true, and no method here clears them. The token
 * check compares a caller's token with the last saved one.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Settings
{
    public class AccessRestrictionStorage : IAccessRestrictionStorage
    {
        private readonly IAppDataSource appDataSource;
        private readonly ISettingsStorage<bool> clientOutdated;
        private readonly ISettingsStorage<bool> apiOutdated;
        private readonly ISettingsStorage<string> unauthorizedAccess;

        public AccessRestrictionStorage(IAppDataSource appDataSource)
        {
            this.appDataSource = appDataSource;

            clientOutdated = createBooleanStorage(AppDataKey.OutdatedClient);
            apiOutdated = createBooleanStorage(AppDataKey.OutdatedApi);
            // The converter uses ?., so a null AppData converts to a null token rather than
            // throwing.
            unauthorizedAccess = SettingsStorageFactory.Create<string>(
                appDataSource,
                null,
                AppDataKey.UnauthorizedApiToken,
                appData => appData?.Value);
        }

        public void SetClientOutdated() => clientOutdated.Save(true);

        public void SetApiOutdated() => apiOutdated.Save(true);

        public void SetUnauthorizedAccess(string token) => unauthorizedAccess.Save(token);

        public bool IsClientOutdated() => clientOutdated.CurrentValue;

        public bool IsApiOutdated() => apiOutdated.CurrentValue;

        /// <summary>
        /// This is plain string equality, so when the stored token is null a null token also counts
        /// as unauthorized.
        /// </summary>
        public bool IsUnauthorized(string token) => token == unauthorizedAccess.CurrentValue;

        private ISettingsStorage<bool> createBooleanStorage(AppDataKey key)
            => SettingsStorageFactory.Create(
                appDataSource,
                false,
                key,
                appData => appData.AsBool());
    }
}
