/*
 * Saves changes to a project from a DTO and requests a full sync if the save succeeded. It then
 * reports time entry changes through the notification service. A null result from the query
 * returns at once, with no sync and no report.
 */
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors
{
    internal sealed class UpdateProjectInteractor : InteractorBase<Task<Result<Project, ProjectSaveFailure>>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IDataChangeNotificationService dataChangeNotificationService;
        private readonly UpdateProjectDto projectDto;

        public UpdateProjectInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IDataChangeNotificationService dataChangeNotificationService,
            UpdateProjectDto projectDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.dataChangeNotificationService = dataChangeNotificationService;

            this.projectDto = projectDto;
        }

        protected override async Task<Result<Project, ProjectSaveFailure>> ExecuteInteractor()
        {
            var result = await databaseQueryFactory.Projects.Update(projectDto).Execute();

            if (result == null)
                return null;

            // Only a successful save triggers a sync. A ProjectSaveFailure result skips the sync
            // but still reaches the time entry change report below.
            if (result.IsSuccess)
            {
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            }

            // Workaround for the display of the project name on the run screen when it's changed from the start screen
            dataChangeNotificationService.ReportTimeEntriesChanges();

            // The result is returned as the query produced it, whether it holds a success or a
            // failure.
            return result;
        }
    }
}
