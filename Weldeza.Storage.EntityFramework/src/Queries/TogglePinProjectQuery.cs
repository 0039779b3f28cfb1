/*
 * Flips the pinned flag of the project with the given local id, marks the flag and the project as
 * needing sync, saves, and returns the new pinned state; false is returned both when no project is
 * found and when the project ends up unpinned.
 */
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class TogglePinProjectQuery : DbQuery<bool>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly long projectId;

        public TogglePinProjectQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime, long projectId)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.projectId = projectId;
        }

        protected override bool ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                var project = db.Projects.WithLocalId(projectId);
                if (project == null)
                    return false;

                // The backup is taken only when no change is pending: toggling false to true to
                // false before a sync keeps the backup at false from the first toggle.
                if (project.IsPinnedSyncStatus != PropertySyncStatus.SyncNeeded)
                    project.IsPinnedBackup = project.IsPinned;
                project.IsPinned = !project.IsPinned;
                project.IsPinnedSyncStatus = PropertySyncStatus.SyncNeeded;
                project.At = getCurrentTime();
                project.SyncStatus = SyncStatus.SyncNeeded;

                db.SaveChanges();

                return project.IsPinned;
            }
        }
    }
}
