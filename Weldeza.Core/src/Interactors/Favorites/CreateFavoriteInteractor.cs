/*
 * Creates a favorite in the local database from the supplied DTO and hands the query's Result back
 * unchanged. Only a successful result has side effects: an analytics event built from the DTO's
 * creation origin and visibility, then a forced full sync.
 */
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Favorites
{
    public class CreateFavoriteInteractor : InteractorBase<Task<Result<Favorite, CreateFavoriteFailure>>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly CreateFavoriteDto favoriteDto;

        public CreateFavoriteInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            CreateFavoriteDto favoriteDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.favoriteDto = favoriteDto;
        }

        protected override async Task<Result<Favorite, CreateFavoriteFailure>> ExecuteInteractor()
        {
            var result = await databaseQueryFactory.Favorites.Create(favoriteDto).Execute();
            // On failure the Result carries a CreateFavoriteFailure and is returned without
            // tracking or syncing, so the caller decides how to report it.
            if (result.IsSuccess)
            {
                analyticsService.Track(new FavoriteCreatedEvent(favoriteDto.CreationOrigin, favoriteDto.IsPublic));
                // Requested only after the awaited insert, so the database already holds the
                // favorite when the sync is asked for.
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            }

            return result;
        }
    }
}
