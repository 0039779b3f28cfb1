/*
 * Exposes the favorites list as a shared observable that re-reads the database whenever the data
 * change notification service signals a favorites change. The stream is built in ExecuteCached,
 * and the shared interactor state is handed to the cached base class.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;

namespace Weldeza.Core.Interactors.Favorites
{
     internal class ObserveFavoritesInteractor : CachedObservableInteractor<ImmutableList<Favorite>>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveFavoritesInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<Favorite>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.notificationService = notificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        private IObservable<ImmutableList<Favorite>> getFavorites()
            => databaseQueryFactory
                .Favorites
                .Get()
                .Execute()
                .ToObservable();

        protected override IObservable<ImmutableList<Favorite>> ExecuteCached()
            => notificationService.Favorites
                .StartWith(Unit.Default)
                .Switch(_ => getFavorites())
                .ShareReplay(1);
    }
}
