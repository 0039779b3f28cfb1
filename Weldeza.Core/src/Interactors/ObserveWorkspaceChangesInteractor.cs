/*
 * Emits the list of workspaces from the local database. The list is loaded once on subscription
 * and reloaded whole on every workspace change notification. The onlyAccessible flag fixed at
 * construction is passed straight to the query, and the stream is shared through ShareReplay.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class ObserveWorkspaceChangesInteractor : CachedObservableInteractor<ImmutableList<Workspace>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly bool onlyAccessible;
        private readonly IDataChangeNotificationService dataChangeNotificationService;

        public ObserveWorkspaceChangesInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<Workspace>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService dataChangeNotificationService,
            bool onlyAccessible)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.onlyAccessible = onlyAccessible;
            this.dataChangeNotificationService = dataChangeNotificationService;
        }

        /// <summary>
        /// StartWith triggers the first load without waiting for a notification. SelectMany does
        /// not cancel an earlier load when a new notification arrives, so overlapping loads can
        /// each emit, in the order they finish.
        /// </summary>
        protected override IObservable<ImmutableList<Workspace>> ExecuteCached() =>
            dataChangeNotificationService.Workspaces
                .StartWith(Unit.Default)
                .SelectMany(_ => getWorkspaces().ToObservable())
                .ShareReplay();

        private async Task<ImmutableList<Workspace>> getWorkspaces()
        {
            return await databaseQueryFactory.Workspaces
                .Get(onlyAccessible)
                .Execute();
        }
    }
}
