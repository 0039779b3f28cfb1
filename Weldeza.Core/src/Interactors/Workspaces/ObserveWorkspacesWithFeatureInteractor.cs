/*
 * Emits the set of workspace ids for which the stored data marks the given feature as available.
 * The query runs on subscription and again after each workspace change notification. The latest
 * set is shared through ShareReplay.
 */
using Weldeza.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Workspaces
{
    internal class ObserveWorkspacesWithFeatureInteractor : CachedObservableInteractor<HashSet<long>>
    {
        private IDatabaseQueryFactory databaseQueryFactory;
        private IDataChangeNotificationService dataChangeNotificationService;
        private Feature feature;

        public ObserveWorkspacesWithFeatureInteractor(
            ILog log,
            ISharedInteractorState<IObservable<HashSet<long>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService dataChangeNotificationService,
            Feature feature)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.dataChangeNotificationService = dataChangeNotificationService;
            this.feature = feature;
        }

        /// <summary>
        /// SelectMany lets overlapping queries all emit, in the order they finish, instead of
        /// dropping a superseded one as Switch would.
        /// </summary>
        protected override IObservable<HashSet<long>> ExecuteCached() =>
            dataChangeNotificationService.Workspaces
                .StartImmediately()
                .SelectMany(_ => getWorkspacesWithFeaturePermissionAvailable().ToObservable())
                .ShareReplay();

        /// <summary>
        /// The filtering by feature happens inside the database query; this method only forwards
        /// the feature captured at construction.
        /// </summary>
        private Task<HashSet<long>> getWorkspacesWithFeaturePermissionAvailable()
            => databaseQueryFactory.Workspaces.GetWorkspacesWithFeaturePermissionAvailable(feature).Execute();
    }
}
