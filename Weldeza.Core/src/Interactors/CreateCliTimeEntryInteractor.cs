/*
 * Creates a time entry from a command-line style DTO. It gates on the base's running-entry check,
 * then loads the default project settings from preferences unless told to skip them. Both are
 * passed with the origin to the CreateFromCli query. On success it reports start analytics and
 * forces a full sync. A failure whose inner exception is a project/workspace mismatch is tracked
 * as its own event and turned into a null result, while any other exception propagates.
 */
using System;
using System.Threading.Tasks;

using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class CreateCliTimeEntryInteractor : TimeEntryCreationWithAnalyticsInteractorBase, IInteractor<Task<TimeEntry>>
    {
        private readonly ISyncManager syncManager;
        /// <summary>
        /// When true, preferences are never read and CreateFromCli receives null default project
        /// settings.
        /// </summary>
        private readonly bool skipDefaultProjectCheck;
        private readonly CreateCliTimeEntryDto timeEntryDto;

        public CreateCliTimeEntryInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            IPomodoroTimerService pomodoroTimerService,
            CreateCliTimeEntryDto timeEntryDto,
            TimeEntryStartOrigin origin,
            bool skipDefaultProjectCheck)
            : base(log, analyticsService, databaseQueryFactory, pomodoroTimerService, origin)
        {
            this.syncManager = syncManager;
            this.timeEntryDto = timeEntryDto;
            this.skipDefaultProjectCheck = skipDefaultProjectCheck;
        }

        protected override async Task<TimeEntry> ExecuteInteractor()
        {
            var canStartTimeEntry = await CanStartNewRunningTimeEntry();
            if (!canStartTimeEntry)
                return null;

            // Loaded outside the try block, so an exception while reading preferences is not seen
            // by the mismatch filter and propagates as is.
            var defaultProjectSettings = await getDefaultProject();

            try
            {
                var timeEntry = await DatabaseQueryFactory.TimeEntries.CreateFromCli(timeEntryDto, defaultProjectSettings, Origin).Execute();
                if (timeEntry is null)
                    return null;

                // isContinue false means a keyboard-shortcut origin is reported as StartTimeEntry.
                ReportAnalyticsEvents(timeEntry, false);
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
                return timeEntry;
            }
            catch (Exception ex) when (ex.InnerException is TimeEntryProjectWorkspaceMismatchException)
            {
                AnalyticsService.Track(new TimeEntryProjectWorkspaceMismatchEvent(Origin));
                return null;
            }
            catch
            {
                throw;
            }
        }

        private async Task<Shared.Models.Settings.DefaultProjectSettings?> getDefaultProject()
        {
            if (skipDefaultProjectCheck)
                return null;

            var preferences = await DatabaseQueryFactory.Preferences.Get().Execute();
            // Returns the stored settings as they are; whether they actually name a project is
            // left to CreateFromCli.
            return preferences.DefaultProjectSettings;
        }
    }
}
