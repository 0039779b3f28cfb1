/*
 * Writes edited preferences through the storage query, then requests a full sync, and returns the
 * preferences that the query produced.
 */
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors
{
    internal sealed class UpdatePreferencesInteractor : InteractorBase<Task<Preferences>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;

        private readonly EditPreferencesDto preferencesDto;

        public UpdatePreferencesInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            EditPreferencesDto preferences)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;

            preferencesDto = preferences;
        }

        protected override async Task<Preferences> ExecuteInteractor()
        {
            // The update is awaited first, so the sync request only follows a write that did not
            // throw.
            var preferences = await databaseQueryFactory.Preferences.Update(preferencesDto).Execute();

            // Requested after every completed update, including one where the query returns null,
            // because no check of the result comes before it.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return preferences;
        }
    }
}
