/*
 * Archives the project with the given id in local storage and then forces a full sync tagged as a
 * data change; the id is fixed at construction, so each instance archives one project.
 */
using System.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors
{
    internal class ArchiveProjectInteractor : InteractorBase<Task>
    {
        private readonly long projectId;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;

        public ArchiveProjectInteractor(ILog log, IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager, long projectId) : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.projectId = projectId;
        }

        /// <summary>
        /// The archive must finish locally before the sync is forced; otherwise the sync could run
        /// without the change.
        /// </summary>
        protected override async Task ExecuteInteractor()
        {
            // Execute is awaited, so an exception from the archive leaves this method before any
            // sync is requested.
            await databaseQueryFactory.Projects.Archive(projectId).Execute();

            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
        }
    }
}
