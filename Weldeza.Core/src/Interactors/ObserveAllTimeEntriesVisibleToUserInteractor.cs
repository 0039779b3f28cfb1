/*
 * Provides a shared, cached stream of all time entries visible to the user. The database is
 * queried once on subscription and again whenever time entries or workspaces change. Only the
 * newest query's result is kept, and the latest list is replayed to later subscribers.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class ObserveAllTimeEntriesVisibleToUserInteractor
        : CachedObservableInteractor<IEnumerable<TimeEntry>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IDataChangeNotificationService notificationService;
        /// <summary>
        /// Forwarded unchanged to GetAllVisible on every reload.
        /// </summary>
        private readonly bool includeContext;

        public ObserveAllTimeEntriesVisibleToUserInteractor(ILog log,
            ISharedInteractorState<IObservable<IEnumerable<TimeEntry>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService,
            bool includeContext)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;
            this.includeContext = includeContext;
        }

        protected override IObservable<IEnumerable<TimeEntry>> ExecuteCached()
        {
            return notificationService.TimeEntries
                .Merge(notificationService.Workspaces)
                .StartWith(Unit.Default)
                .Switch(_ => getTimeEntries())
                .ShareReplay();
        }

        IObservable<IEnumerable<TimeEntry>> getTimeEntries()
            => databaseQueryFactory.TimeEntries.GetAllVisible(includeContext).Execute().ToObservable();
    }
}
