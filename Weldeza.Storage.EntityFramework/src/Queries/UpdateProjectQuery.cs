/*
 * Updates a stored project from a DTO and returns the result mapped to the shared Project model.
 * The project is loaded with its client, another project with the same name and client id makes
 * the update fail with AlreadyExists, and otherwise the changed fields are applied, saved and
 * mapped. Each changed property keeps a backup and its own sync flag. A project missing for the
 * given local id returns null.
 */
using System.Linq;
using System.Reactive.Subjects;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class UpdateProjectQuery : DbQuery<Result<Project, ProjectSaveFailure>>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly UpdateProjectDto projectDto;

        public UpdateProjectQuery(
            DbQueryContext context, CurrentTimeProvider getCurrentTime, UpdateProjectDto projectDto)
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.projectDto = projectDto;
        }

        protected override Result<Project, ProjectSaveFailure> ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                var dbProject = db.Projects
                    .Include(p => p.Client)
                    .WithLocalId(projectDto.Id);

                if (dbProject == null)
                    return null;

                // The duplicate check runs before any change, so nothing is saved when it fails.
                if (projectAlreadyExists(db))
                    return ProjectSaveFailure.AlreadyExists;

                update(dbProject);

                db.SaveChanges();

                // The workspace is loaded after saving because the first query included only
                // Client, so the mapped project has its workspace filled in.
                db.Entry(dbProject).Reference(c => c.Workspace).Load();

                return dbProject.ProjectTo<Project>();
            }
        }

        /// <summary>
        /// Each of the four properties is handled the same way: the backup is taken only when the
        /// property is not already SyncNeeded, so it keeps the last synced value across repeated
        /// edits. For example, synced Name "A" edited to "B" backs up "A", and a later edit to "C"
        /// still leaves "A" as the backup.
        /// </summary>
        private void update(Entities.Project dbProject)
        {
            if (dbProject.Name != projectDto.Name)
            {
                if (dbProject.NameSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbProject.NameBackup = dbProject.Name;
                dbProject.Name = projectDto.Name;
                dbProject.NameSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbProject.IsPrivate != projectDto.IsPrivate)
            {
                if (dbProject.IsPrivateSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbProject.IsPrivateBackup = dbProject.IsPrivate;
                dbProject.IsPrivate = projectDto.IsPrivate;
                dbProject.IsPrivateSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbProject.Color != projectDto.Color)
            {
                if (dbProject.ColorSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbProject.ColorBackup = dbProject.Color;
                dbProject.Color = projectDto.Color;
                dbProject.ColorSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            if (dbProject.ClientId != projectDto.ClientId)
            {
                if (dbProject.ClientIdSyncStatus != PropertySyncStatus.SyncNeeded)
                    dbProject.ClientIdBackup = dbProject.ClientId;
                dbProject.ClientId = projectDto.ClientId;
                dbProject.ClientIdSyncStatus = PropertySyncStatus.SyncNeeded;
            }

            // At and the overall SyncStatus are set on every call, even when no property differed.
            dbProject.At = getCurrentTime();
            dbProject.SyncStatus = SyncStatus.SyncNeeded;
        }

        /// <summary>
        /// Compares against every other stored project, with no workspace filter. Project 4 renamed
        /// to "Web" with client 2 fails if project 9 already has "Web" and client 2; project 4
        /// itself is excluded, so keeping its own name passes.
        /// </summary>
        private bool projectAlreadyExists(WeldezaDatabase db)
            =>
                db.Projects.Any(p => p.Id != projectDto.Id && p.Name == projectDto.Name && p.ClientId == projectDto.ClientId);
    }
}
