/*
 * Emits the user's default workspace id. It combines the stored user, loaded once on subscription,
 * with users pushed by change notifications. Missing ids and repeats are filtered out, and the
 * result is shared through the cached base state.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class ObserveDefaultWorkspaceIdInteractor : CachedObservableInteractor<long>
    {
        private readonly IDataChangeNotificationService dataChangeNotificationService;

        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveDefaultWorkspaceIdInteractor(
            ILog log,
            ISharedInteractorState<IObservable<long>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService dataChangeNotificationService)
            : base(log, state)
        {
            this.dataChangeNotificationService = dataChangeNotificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        protected override IObservable<long> ExecuteCached()
        {
            var userObservable = dataChangeNotificationService.User
                .Merge(databaseQueryFactory.User.Get().Execute().ToObservable());

            // A null user or null DefaultWorkspaceId is dropped by WhereHasValue.
            // DistinctUntilChanged suppresses updates to the user that keep the same default
            // workspace.
            return userObservable
                .Select(user => user?.DefaultWorkspaceId)
                .WhereHasValue()
                .DistinctUntilChanged()
                .ShareReplay();
        }
    }
}
