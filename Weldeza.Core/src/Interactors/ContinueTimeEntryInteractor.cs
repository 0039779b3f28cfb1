/*
 * Restarts an existing time entry, identified by timeEntryId, as a new running entry. It first
 * asks the shared base whether a new running entry may start, which can end a pomodoro session. It
 * then checks the entry's project, and if that query reports false, an injected dialog decides
 * whether to go on. The ContinueTimeEntry query does the write, after which a full sync is forced
 * and start analytics are reported with isContinue set. Null comes back whenever a step declines
 * or the query yields no entry.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class ContinueTimeEntryInteractor : TimeEntryCreationWithAnalyticsInteractorBase, IInteractor<Task<Shared.Models.TimeEntry>>
    {
        /// <summary>
        /// Factory for the confirmation prompt shown when the entry's project is not active; each
        /// call builds a fresh observable, and only a true answer lets the continue proceed.
        /// </summary>
        private readonly Func<IObservable<bool?>> shouldContinueWithoutArchivedProjectDialog;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        /// <summary>
        /// Nullable id handed unchanged to both the project-status query and the continue query.
        /// </summary>
        private readonly long? timeEntryId;

        /// <summary>
        /// The continue mode is cast to TimeEntryStartOrigin by numeric value, so each mode lands
        /// on whichever origin shares its underlying number; the cast does no checking.
        /// </summary>
        public ContinueTimeEntryInteractor(
            ILog log,
            Func<IObservable<bool?>> shouldContinueWithoutArchivedProjectDialog,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            IPomodoroTimerService pomodoroTimerService,
            long? timeEntryId,
            ContinueTimeEntryMode continueMode)
            : base(log, analyticsService, databaseQueryFactory, pomodoroTimerService, (TimeEntryStartOrigin)continueMode)
        {
            this.shouldContinueWithoutArchivedProjectDialog = shouldContinueWithoutArchivedProjectDialog;
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.timeEntryId = timeEntryId;
        }

        protected override async Task<Shared.Models.TimeEntry> ExecuteInteractor()
        {
            var canStartTimeEntry = await CanStartNewRunningTimeEntry();
            if (!canStartTimeEntry)
                return null;

            var checkProjectStatus = await databaseQueryFactory.TimeEntries.HasActiveProjectOrNoProjectQuery(timeEntryId).Execute();
            // Only a false result opens the dialog; any other result goes straight on to the
            // continue query.
            if (checkProjectStatus == false)
            {
                // Awaiting an observable through GetAwaiter waits for its last value, so the
                // dialog stream has to emit and complete before execution resumes.
                var shouldContinue = await shouldContinueWithoutArchivedProjectDialog().GetAwaiter();
                // Comparing with true makes both false and null count as a refusal.
                if (shouldContinue != true)
                    return null;
            }

            var timeEntry = await DatabaseQueryFactory.TimeEntries.ContinueTimeEntry(timeEntryId, Origin).Execute();
            if (timeEntry is null)
                return null;

            // Reached only after a non-null entry came back, so a failed continue never triggers a
            // sync.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            // isContinue true makes keyboard-shortcut origins report ContinueTimeEntry instead of
            // StartTimeEntry.
            ReportAnalyticsEvents(timeEntry, isContinue: true);
            return timeEntry;
        }
    }
}
