/*
 * Keeps in-memory lists of time entries, projects with their tasks, clients and tags for drop-down
 * use. Each list is loaded on first access from a new database context. A property returns its
 * cached list until a change notification sets the matching field to null, and the next read then
 * reloads it. The constructor subscribes to the change streams, so invalidation works as soon as
 * the store exists. Each list leaves out items whose workspace is inaccessible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Storage.EntityFramework.Queries;
using static Weldeza.Storage.EntityFramework.Mappings.ModelMapping;
using SharedClient = Weldeza.Shared.Models.Client;
using SharedProject = Weldeza.Shared.Models.Project;
using SharedTag = Weldeza.Shared.Models.Tag;
using EntitiesClient = Weldeza.Storage.EntityFramework.Entities.Client;
using EntitiesProject = Weldeza.Storage.EntityFramework.Entities.Project;
using EntitiesTag = Weldeza.Storage.EntityFramework.Entities.Tag;
using EntitiesTimeEntry = Weldeza.Storage.EntityFramework.Entities.TimeEntry;

namespace Weldeza.Storage.EntityFramework.Utilities
{
    internal class DropDownCacheStore
    {
        private readonly DbQueryContext context;
        private readonly IDataChangeNotificationService dataChangeNotificationService;

        /// <summary>
        /// A null field means the list is not loaded yet or is stale. Only the notification
        /// handlers reset these fields, and only the public properties fill them.
        /// </summary>
        private ImmutableList<TimeEntry> timeEntries;
        private ImmutableList<ProjectDropDownDto> projectsAndTasks;
        private ImmutableList<Weldeza.Shared.Models.Client> clients;
        private ImmutableList<Weldeza.Shared.Models.Tag> tags;

        /// <summary>
        /// The ??= operator runs the query only when the field is null, so repeated reads between
        /// changes reuse one list.
        /// </summary>
        public ImmutableList<TimeEntry> TimeEntries
            => timeEntries ??= getTimeEntries();

        public ImmutableList<ProjectDropDownDto> ProjectsAndTasks
            => projectsAndTasks ??= getProjectsAndTasks();

        public ImmutableList<Weldeza.Shared.Models.Client> Clients
            => clients ??= getClients();

        public ImmutableList<Weldeza.Shared.Models.Tag> Tags
            => tags ??= getTags();

        public DropDownCacheStore(DbQueryContext context, IDataChangeNotificationService dataChangeNotificationService)
        {
            this.context = context;
            this.dataChangeNotificationService = dataChangeNotificationService;

            setupInvalidation();
        }

        private void setupInvalidation()
        {
            // Each subscription only clears a field. Reloading waits until the next property read,
            // so many changes in a row cost one query.
            dataChangeNotificationService.TimeEntries
                .Subscribe(_ => timeEntries = null);

            // Project entries copy client names and task data, so a change to clients, projects or
            // tasks must each drop the project list.
            Observable.Merge(
                dataChangeNotificationService.Clients,
                dataChangeNotificationService.Projects,
                dataChangeNotificationService.Tasks)
                .Subscribe(_ => projectsAndTasks = null);

            dataChangeNotificationService.Clients
                .Subscribe(_ => clients = null);

            dataChangeNotificationService.Tags
                .Subscribe(_ => tags = null);
        }

        private ImmutableList<TimeEntry> getTimeEntries()
        {
            using (var db = createDbContext())
            {
                return db.TimeEntries
                    .Include(te => te.Workspace)
                    .Include(te => te.Project.Client.Workspace)
                    .Include(te => te.Task.Workspace)
                    .Include(te => te.Tags)
                    .Where(te => !te.Workspace.IsInaccessible)
                    .Where(te => !te.Duration.HasValue || te.Duration >= 0)
                    .Where(te => te.Project == null || (te.Project != null && te.Project.IsActive))
                    .ProjectToImmutableList<EntitiesTimeEntry, TimeEntry>();
            }
        }

        private ImmutableList<ProjectDropDownDto> getProjectsAndTasks()
        {
            using (var db = createDbContext())
            {
                var projects = db.Projects
                    .Include(p => p.Workspace)
                    .Include(p => p.Client.Workspace)
                    .Where(p => !p.Workspace.IsInaccessible)
                    .Where(p => p.IsActive)
                    .Select(p => new ProjectDropDownDto
                    (
                        p.Id,
                        p.ServerId,
                        p.Name,
                        p.IsBillable,
                        p.IsPinned,
                        p.Color,
                        p.Client != null
                            ? new ClientDropDownDto(p.Client.Id, p.Client.Name)
                            : default(ClientDropDownDto),
                        new WorkspaceDropDownDto(
                            p.WorkspaceId,
                            p.Workspace.Name,
                            p.Workspace.LogoUrl,
                            p.Workspace.Permissions
                        ),
                        new List<TaskDropDownDto>(),
                        p.Permissions
                    ))
                    .ToList();

                // Active tasks are grouped by project id into a dictionary, so each project can
                // look up its tasks once instead of scanning all tasks.
                var tasks = db.Tasks
                    .Where(t => t.IsActive)
                    .Select(t => new
                    {
                        Id = t.Id,
                        Name = t.Name,
                        ProjectId = t.ProjectId
                    })
                    .GroupBy(t => t.ProjectId, t => t)
                    .ToDictionary(g => g.Key, g => g.ToList());

                foreach (var project in projects)
                {
                    // Projects with no active tasks keep their empty list. Tasks whose project was
                    // filtered out above are never attached.
                    if (!tasks.TryGetValue(project.Id, out var taskList)) continue;

                    // Each task is paired with its owning project's data. For example, a task
                    // under project 5 named "Web" gets project id 5 and name "Web" copied in.
                    var taskDropDowns = taskList.Select(t => toTaskDropDownDto(t.Id, t.Name, project));

                    project.Tasks.AddRange(taskDropDowns);
                }

                return projects.ToImmutableList();
            }
        }

        private ImmutableList<Weldeza.Shared.Models.Client> getClients()
        {
            using (var db = createDbContext())
            {
                return db.Clients
                    .Include(c => c.Workspace)
                    .Where(c => !c.Workspace.IsInaccessible)
                    .Where(c => !c.IsArchived)
                    .ProjectToImmutableList<EntitiesClient, SharedClient>();
            }
        }

        private ImmutableList<Weldeza.Shared.Models.Tag> getTags()
        {
            using (var db = createDbContext())
            {
                return db.Tags
                    .Include(t => t.Workspace)
                    .Where(t => !t.Workspace.IsInaccessible)
                    .ProjectToImmutableList<EntitiesTag, SharedTag>();
            }
        }

        /// <summary>
        /// Each loader disposes the context it gets here when its using block ends, so no context
        /// outlives a single query.
        /// </summary>
        private WeldezaDatabase createDbContext()
            => context.CreateContext();

        /// <summary>
        /// Copies the project's id, name, colour, billable flag, workspace and client into the task
        /// DTO, so a task entry can be shown without looking up its project.
        /// </summary>
        private static TaskDropDownDto toTaskDropDownDto(long id, string name, ProjectDropDownDto project)
            => new TaskDropDownDto(
                id,
                name,
                project.Id,
                project.Name,
                project.Color,
                project.IsBillable,
                project.Workspace.Id,
                project.Workspace.Name,
                project.Client);
    }
}
