/*
 * Creates a time entry: a running one, or a finished one when the DTO carries a duration. Only
 * running entries go through the base's check, which may stop a pomodoro session after
 * confirmation. Before writing, the DTO may be replaced by a copy filled from the user's default
 * project preference. The Create query then stores it, and on success start analytics are reported
 * and a full sync is forced. A project/workspace mismatch wrapped as an inner exception becomes a
 * tracked event and a null result; other exceptions propagate.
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
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal sealed class CreateTimeEntryInteractor : TimeEntryCreationWithAnalyticsInteractorBase, IInteractor<Task<TimeEntry>>
    {
        private readonly ISyncManager syncManager;
        private readonly bool skipDefaultProjectCheck;
        /// <summary>
        /// Not readonly because setDefaultProjectIfNeeded swaps in a modified copy before Create
        /// reads it.
        /// </summary>
        private CreateTimeEntryDto timeEntryDto;

        public CreateTimeEntryInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            IPomodoroTimerService pomodoroTimerService,
            CreateTimeEntryDto timeEntryDto,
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
            // A DTO with a duration describes a finished entry, so the pomodoro check for a new
            // running entry is skipped.
            if (!timeEntryDto.Duration.HasValue)
            {
                var canStartTimeEntry = await CanStartNewRunningTimeEntry();
                if (!canStartTimeEntry)
                    return null;
            }

            // Has to run before Create, since it decides which DTO Create receives.
            await setDefaultProjectIfNeeded();

            try
            {
                var timeEntry = await DatabaseQueryFactory.TimeEntries.Create(timeEntryDto, Origin).Execute();
                if (timeEntry is null)
                    return null;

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

        private async Task setDefaultProjectIfNeeded()
        {
            if (skipDefaultProjectCheck)
                return;

            // An explicitly chosen project always wins; the default only fills in a missing one.
            if (timeEntryDto.ProjectId.HasValue)
                return;

            var preferences = await DatabaseQueryFactory.Preferences.Get().Execute();
            var settings = preferences.DefaultProjectSettings;
            // No default project configured, so the DTO stays as given.
            if (!settings.ProjectId.HasValue)
                return;

            var project = await getProject(settings.ProjectId.Value);
            // If the lookup returns null, the default is ignored and the entry is created without
            // a project rather than failing.
            if (project is null)
                return;

            // The copy takes workspace and billability from the project, and project and task from
            // the settings. For example, default project 7 in workspace 3 with IsBillable null
            // yields WorkspaceId 3, ProjectId 7 and IsBillable false; every other DTO field is
            // kept.
            timeEntryDto = timeEntryDto with
            {
                WorkspaceId = project.WorkspaceId,
                ProjectId = settings.ProjectId,
                TaskId = settings.TaskId,
                IsBillable = project.IsBillable.GetValueOrDefault(),
            };
        }

        private async Task<Project> getProject(long projectId)
        {
            return await DatabaseQueryFactory.Entities.GetById<Project>(projectId).Execute();
        }
    }
}
