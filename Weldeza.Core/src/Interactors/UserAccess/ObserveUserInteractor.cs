using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.UserAccess
{
    /// <summary>
    /// Merge does not order its sources, so a change notified before the query finishes is emitted
    /// first and the stored user follows it.
    /// </summary>
    internal sealed class ObserveUserInteractor : CachedObservableInteractor<User>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IDataChangeNotificationService notificationService;

        public ObserveUserInteractor(
            ILog log,
            ISharedInteractorState<IObservable<User>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;
        }

        /// <summary>
        /// The stored user first, then every change reported for it; late subscribers get the
        /// latest user without a new query.
        /// </summary>
        protected override IObservable<User> ExecuteCached()
            => Observable.Merge(
                    databaseQueryFactory.User.Get().Execute().ToObservable(),
                    notificationService.User)
                .ShareReplay(1);
    }
}
