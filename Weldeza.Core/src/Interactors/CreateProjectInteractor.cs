/*
 * Creates a project from a DTO in local storage and tracks a ProjectCreatedEvent with the DTO's
 * creation origin and action. It then requests a full sync if the save succeeded. The result
 * carries either the project or a ProjectSaveFailure, and it is returned as the query produced it.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors
{
    internal class CreateProjectInteractor : InteractorBase<Task<Result<Project, ProjectSaveFailure>>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;

        private readonly CreateProjectDto projectDto;

        public CreateProjectInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService,
            ISyncManager syncManager,
            CreateProjectDto projectDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.projectDto = projectDto;
            this.analyticsService = analyticsService;
        }

        protected override async Task<Result<Project, ProjectSaveFailure>> ExecuteInteractor()
        {
            var project = await databaseQueryFactory.Projects.Create(projectDto).Execute();

            // A null result returns at once, with no analytics event and no sync request.
            if (project == null)
                return null;

            // Tracked before IsSuccess is checked, so a result that holds a ProjectSaveFailure is
            // still counted as a created project.
            analyticsService.Track(new ProjectCreatedEvent(projectDto.EntityCreationOrigin, projectDto.EntityCreationAction));

            // Only a successful save is synced; failed results return without any sync request.
            if (project.IsSuccess)
            {
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            }

            return project;
        }
    }
}
