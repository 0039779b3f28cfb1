/*
 * Exposes the goals list as a shared observable that reloads from the database every time the
 * notification service reports a goals change. The cached base class receives the shared state,
 * and this class only supplies the stream in ExecuteCached.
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
using Weldeza.Core.Extensions;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;

namespace Weldeza.Core.Interactors.Goals
{
    internal sealed class ObserveGoalsInteractor : CachedObservableInteractor<ImmutableList<Goal>>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveGoalsInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<Goal>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.notificationService = notificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        private IObservable<ImmutableList<Goal>> getGoals()
            => databaseQueryFactory
                .Goals
                .Get()
                .Execute()
                .ToObservable();

        protected override IObservable<ImmutableList<Goal>> ExecuteCached()
            => notificationService.Goals
                .StartWith(Unit.Default)
                .Switch(_ => getGoals())
                .ShareReplay(1);
    }
}
