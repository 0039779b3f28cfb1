/*
 * Continues a pomodoro time entry. It first asks the shared base whether a new running entry may
 * start. It then runs the ContinuePomodoroTimeEntry query with the DTO and the start origin,
 * requests a full sync and reports analytics for the new entry. A refusal or a null from the query
 * ends the run with null and no sync. A project/workspace mismatch thrown during the run is
 * tracked as its own analytics event and also yields null, while other exceptions reach the
 * caller.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors
{
    internal sealed class ContinuePomodoroTimeEntryInteractor : TimeEntryCreationWithAnalyticsInteractorBase,
            IInteractor<Task<TimeEntry>>
    {
        private readonly ISyncManager syncManager;
        private readonly ContinuePomodoroTimeEntryDto timeEntryDto;

        public ContinuePomodoroTimeEntryInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            IPomodoroTimerService pomodoroTimerService,
            ContinuePomodoroTimeEntryDto timeEntryDto,
            ContinueTimeEntryMode continueMode) : base(log, analyticsService, databaseQueryFactory, pomodoroTimerService, (TimeEntryStartOrigin)continueMode)
        {
            this.syncManager = syncManager;
            this.timeEntryDto = timeEntryDto;
        }

        protected override async Task<TimeEntry> ExecuteInteractor()
        {
            try
            {
                var canStartTimeEntry = await CanStartNewRunningTimeEntry();
                if (!canStartTimeEntry)
                    return null;

                var timeEntry = await DatabaseQueryFactory.TimeEntries
                    .ContinuePomodoroTimeEntry(timeEntryDto, Origin)
                    .Execute();

                if (timeEntry == null)
                    return null;
                
                // Reached only with a non-null entry; isContinue: true marks the reported
                // analytics as a continuation rather than a fresh start.
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
                ReportAnalyticsEvents(timeEntry, isContinue: true);

                return timeEntry;
            }
            catch (TimeEntryProjectWorkspaceMismatchException)
            {
                AnalyticsService.Track(new Core.Analytics.Events.TimeEntryProjectWorkspaceMismatchEvent(Origin));
                return null;
            }
            catch
            {
                throw;
            }
        }
    }
}
