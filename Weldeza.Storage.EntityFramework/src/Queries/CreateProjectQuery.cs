/*
 * Inserts a new project built from a validated creation DTO and returns it mapped to the shared
 * model, or an AlreadyExists failure. The constructor throws on bad input before any database work
 * is done. ExecuteQuery then builds the entity as active and needing sync, stamped with the
 * current time, and checks for a duplicate. If there is none, it adds and saves the entity and
 * loads its workspace and client before mapping.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class CreateProjectQuery : DbQuery<Result<Weldeza.Shared.Models.Project, ProjectSaveFailure>>
    {
        private readonly CreateProjectDto projectDto;
        private readonly CurrentTimeProvider getCurrentTime;

        /// <summary>
        /// Name and color are checked in this order, so a blank name is reported even if the color
        /// is also bad; whitespace-only values such as "  " count as missing.
        /// </summary>
        public CreateProjectQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, CreateProjectDto project)
            : base(context)
        {
            if (string.IsNullOrWhiteSpace(project.Name))
                throw new System.InvalidOperationException("Project's name must be set.");

            if (string.IsNullOrWhiteSpace(project.Color))
                throw new System.InvalidOperationException("Project's color must be set.");

            if (!Validation.IsValidHexColor(project.Color))
                throw new System.InvalidOperationException("Project's color is in an invalid format.");

            getCurrentTime = currentTimeProvider;
            projectDto = project;
        }

        protected override Result<Weldeza.Shared.Models.Project, ProjectSaveFailure> ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                var project = new Project
                {
                    Name = projectDto.Name,
                    WorkspaceId = projectDto.WorkspaceId,
                    ClientId = projectDto.ClientId,
                    Color = projectDto.Color,
                    IsBillable = projectDto.IsBillable,
                    IsPrivate = projectDto.IsPrivate,
                    IsActive = true,

                    At = getCurrentTime(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                // A duplicate is an existing project with the same name, client id and workspace
                // id; the new entity has not been added to the context yet, so it cannot match
                // itself, and nothing is saved when a duplicate is found.
                if (projectAlreadyExists(db, projectDto.Name, projectDto.ClientId, projectDto.WorkspaceId))
                    return ProjectSaveFailure.AlreadyExists;

                project.NormalizeBackupAndSyncStatusOnCreation();
                db.Projects.Add(project);
                db.SaveChanges();
                // The workspace and client navigations are loaded explicitly so the mapped model can
                // include their data. Without it the references would be null after the insert.
                db.Entry(project).Reference(c => c.Workspace).Load();
                db.Entry(project).Reference(c => c.Client).Load();

                return project.ProjectTo<Weldeza.Shared.Models.Project>();
            }
        }

        private static bool projectAlreadyExists(WeldezaDatabase db, string name, long? clientId, long workspaceId)
            => db.Projects.Any(project => project.Name == name
                                       && project.ClientId == clientId
                                       && project.WorkspaceId == workspaceId);
    }
}
