/*
 * Stops the currently running time entry through a database query that returns the stopped entry.
 * When the query returns null, nothing is tracked or synced and null is returned. Otherwise a stop
 * event is tracked, plus a keyboard-shortcut event for keyboard origins, and a full sync is
 * forced.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class StopRunningTimeEntryInteractor : InteractorBase<Task<TimeEntry>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly TimeEntryStopOrigin origin;
        /// <summary>
        /// Forwarded unchanged to the stop query.
        /// </summary>
        private readonly bool includeContext;

        public StopRunningTimeEntryInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            TimeEntryStopOrigin origin,
            bool includeContext
        )
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.origin = origin;
            this.includeContext = includeContext;
        }

        protected override async Task<TimeEntry> ExecuteInteractor()
        {
            var stoppedEntry = await databaseQueryFactory.TimeEntries.StopRunningTimeEntry(includeContext).Execute();
            if (stoppedEntry is null)
                return null;

            // Analytics run before the sync is forced; both only happen for a non-null result.
            reportAnalyticsEvents();

            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return stoppedEntry;
        }

        private void reportAnalyticsEvents()
        {
            analyticsService.Track(new StopTimeEntryEvent(origin));

            // Every successful stop records a StopTimeEntryEvent; only the Keyboard origin adds a
            // second event.
            if (origin == TimeEntryStopOrigin.Keyboard)
                analyticsService.Track(new KeyboardShortcutEvent(KeyboardShortcut.StopTimeEntry));
        }
    }
}
