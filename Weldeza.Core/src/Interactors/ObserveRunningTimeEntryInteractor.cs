/*
 * Re-reads the running entry from the database whenever time entries change and exposes the latest
 * result as one shared stream. A seed value triggers a first query at subscription, before any
 * change notification arrives, and each later notification starts a fresh query.
 */
using System;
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
    /// <summary>
    /// Shares one cached stream of the running entry, null when none is running.
    /// </summary>
    internal sealed class ObserveRunningTimeEntryInteractor
        : CachedObservableInteractor<TimeEntry?>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IDataChangeNotificationService dataChangeNotificationService;
        /// <summary>
        /// Passed unchanged to every re-query, so it fixes for the life of the stream whether the
        /// query is asked to include context.
        /// </summary>
        private readonly bool includeContext;

        public ObserveRunningTimeEntryInteractor(ILog log,
            ISharedInteractorState<IObservable<TimeEntry?>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService dataChangeNotificationService,
            bool includeContext)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.dataChangeNotificationService = dataChangeNotificationService;
            this.includeContext = includeContext;
        }

        /// <summary>
        /// Example: two changes arriving close together start two queries; if the first has not
        /// finished, only the second one's result is emitted.
        /// </summary>
        protected override IObservable<TimeEntry?> ExecuteCached()
        {
            // Switch keeps only the newest query, so a slower earlier one cannot emit after it.
            return dataChangeNotificationService
                .TimeEntries
                .StartWith(Unit.Default)
                .Select(_ => Observable.FromAsync(() => databaseQueryFactory.TimeEntries.GetRunningTimeEntry(includeContext).Execute()))
                .Switch()
                .ShareReplay();
        }
    }
}
