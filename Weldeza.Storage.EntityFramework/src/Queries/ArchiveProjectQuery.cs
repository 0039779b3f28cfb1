using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class ArchiveProjectQuery : DbQuery
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly long projectId;

        public ArchiveProjectQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime, long projectId)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.projectId = projectId;
        }

        protected override void ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // An unknown local id is a silent no-op.
                var project = db.Projects.WithLocalId(projectId);
                if (project == null)
                    return;

                // The previous IsActive value is kept as a backup so the server state can be
                // restored if the upload is rejected. A property that already had an unsynced
                // change keeps its older backup.
                if (project.IsActiveSyncStatus != PropertySyncStatus.SyncNeeded)
                    project.IsActiveBackup = project.IsActive;
                project.IsActive = false;
                project.IsActiveSyncStatus = PropertySyncStatus.SyncNeeded;
                project.At = getCurrentTime();
                project.SyncStatus = SyncStatus.SyncNeeded;

                db.SaveChanges();
            }
        }
    }
}
