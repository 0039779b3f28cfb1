/*
 * Imports a batch of time-entry records into one workspace of the local database, first creating
 * any tags, clients, projects and tasks they name that don't exist yet. ExecuteQuery opens one
 * database context and runs five import steps in a fixed order. Each step ends with SaveChanges,
 * so the rows it adds get ids and are found by the next step's database lookups. Names are
 * compared case-insensitively by lowercasing both sides, always scoped to the workspace; projects
 * are also matched on client, and tasks on project. Each new row is marked SyncNeeded, and each
 * new tag, client, project and task gets the time provider's value in At.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Entities;
using System.Reactive;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries
{
    /// <summary>
    /// Yields Unit because it carries no result back; its effect is the rows it writes.
    /// </summary>
    internal sealed class ImportEntitiesQuery : DbQuery<Unit>
    {
        /// <summary>
        /// Enumerated afresh by every step and lookup below, so each step sees the whole batch.
        /// </summary>
        private readonly IEnumerable<ImportedTimeEntryDto> importEntities;
        private readonly CurrentTimeProvider currentTimeProvider;
        private readonly long workspaceLocalId;

        /// <summary>
        /// Every project created by the import gets this color.
        /// </summary>
        private const string defaultProjectColor = "#0B83D9";

        public ImportEntitiesQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, long workspaceLocalId, IEnumerable<ImportedTimeEntryDto> importEntities)
            : base(context)
        {
            this.currentTimeProvider = currentTimeProvider;
            this.workspaceLocalId = workspaceLocalId;
            this.importEntities = importEntities;
        }

        /// <summary>
        /// The order is required: projects need saved client ids, tasks need saved project ids, and
        /// time entries need all of them plus the tags.
        /// </summary>
        protected override Unit ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                importTags(db);
                importClients(db);
                importProjects(db);
                importTasks(db);
                importTimeEntries(db);
                return Unit.Default;
            }
        }

        private void importTags(WeldezaDatabase db)
        {
            var tags = getTagNamesToImport(db);

            foreach (var tag in tags)
            {
                var dbTag = new Tag
                {
                    Name = tag,
                    WorkspaceId = workspaceLocalId,
                    At = currentTimeProvider(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                db.Tags.Add(dbTag);
            }

            // Saving here makes the new tags visible to getExistingTags when time entries are
            // built.
            db.SaveChanges();
        }

        /// <summary>
        /// Distinct is case-sensitive, but Except with OrdinalIgnoreCase also deduplicates
        /// case-insensitively, keeping the first spelling. For example, batch tags "Work", "work",
        /// "Home" with "HOME" in the database yield only "Work".
        /// </summary>
        private ImmutableList<string> getTagNamesToImport(WeldezaDatabase db)
        {
            var entityTags = importEntities
                .Where(entity => entity.TagNames != null)
                .SelectMany(entity => entity.TagNames)
                .WhereNot(string.IsNullOrWhiteSpace)
                .Distinct();

            var existingTags = getExisting<Tag>(db, entityTags)
                .Select(tag => tag.Name);

            return entityTags
                .Except(existingTags, StringComparer.OrdinalIgnoreCase)
                .ToImmutableList();
        }

        /// <summary>
        /// Blank names are not filtered here because getExisting drops them.
        /// </summary>
        private ImmutableList<Tag> getExistingTags(WeldezaDatabase db)
        {
            var allTags = importEntities
                .Where(entity => entity.TagNames != null)
                .SelectMany(entity => entity.TagNames);

            return getExisting<Tag>(db, allTags);
        }

        private void importClients(WeldezaDatabase db)
        {
            var clients = getClientsToImport(db);

            foreach (var client in clients)
            {
                var dbClient = new Client
                {
                    Name = client,
                    WorkspaceId = workspaceLocalId,
                    At = currentTimeProvider(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                db.Clients.Add(dbClient);
            }

            // Saved before importProjects so the new clients can be looked up with their ids.
            db.SaveChanges();
        }

        private ImmutableList<string> getClientsToImport(WeldezaDatabase db)
        {
            var entityClients = importEntities
                .Select(entity => entity.ClientName)
                .WhereNot(string.IsNullOrWhiteSpace)
                .Distinct();

            var existingClients = getExisting<Client>(db, entityClients)
                .Select(client => client.Name);

            return entityClients
                .Except(existingClients, StringComparer.OrdinalIgnoreCase)
                .ToImmutableList();
        }

        private ImmutableList<Client> getExistingClients(WeldezaDatabase db)
        {
            var allClients = importEntities
                .Select(entity => entity.ClientName);

            return getExisting<Client>(db, allClients);
        }

        private void importProjects(WeldezaDatabase db)
        {
            // Keys are lowercased names. ToDictionary throws if two clients in the workspace
            // lowercase to the same name.
            var existingClients = getExistingClients(db).ToDictionary(client => client.Name.ToLower(), client => client.Id);

            var existingProjects = getExistingProjects(db).ToList();

            var entityProjects = importEntities.WhereNot(entity => string.IsNullOrWhiteSpace(entity.ProjectName));

            foreach (var entityProject in entityProjects)
            {
                var projectName = entityProject.ProjectName;
                // Null for a record with no client name; otherwise it relies on importClients
                // having saved a client for every non-blank name.
                var clientId = getExistingClientId(entityProject.ClientName, existingClients);

                // A null clientId matches only projects without a client, so the same project name
                // under different clients gives separate projects.
                var projectAlreadyExists = existingProjects.Any(project =>
                    project.Name.ToLower() == projectName.ToLower() && project.ClientId == clientId);

                if (projectAlreadyExists)
                    continue;

                var project = new Project
                {
                    Name = projectName,
                    WorkspaceId = workspaceLocalId,
                    ClientId = clientId,
                    Color = defaultProjectColor,
                    IsBillable = entityProject.IsBillable,
                    IsPrivate = true,
                    IsActive = true,
                    At = currentTimeProvider(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                db.Projects.Add(project);
                // Added to the in-memory list so a later record with the same project and client
                // is skipped instead of inserted twice; the match needs only name and ClientId,
                // not the not-yet-assigned id.
                existingProjects.Add(project);
            }

            // Saved so importTasks can read the new projects' ids.
            db.SaveChanges();
        }

        /// <summary>
        /// Matches on name only, across all clients; callers narrow by client id.
        /// </summary>
        private ImmutableList<Project> getExistingProjects(WeldezaDatabase db)
        {
            var allProjects = importEntities
                .Select(entity => entity.ProjectName);

            return getExisting<Project>(db, allProjects);
        }

        private void importTasks(WeldezaDatabase db)
        {
            var existingClients = getExistingClients(db).ToDictionary(client => client.Name.ToLower(), client => client.Id);

            var existingProjects = getExistingProjects(db);

            var existingTasks = getExistingTasks(db).ToList();

            // Only records naming both a task and a project get a task, since every task is
            // created under a project.
            var importEntitiesWithTasks = importEntities.Where(containsTask);

            foreach (var entity in importEntitiesWithTasks)
            {
                var taskName = entity.TaskName;
                // Uses First, which throws if no project matches; importProjects has created one
                // for every record with a project name, keyed the same way.
                var projectId = getProjectId();

                var taskAlreadyExists = existingTasks.Any(task => task.Name.ToLower() == taskName.ToLower() && task.ProjectId == projectId);

                if (taskAlreadyExists)
                    continue;

                var task = new Weldeza.Storage.EntityFramework.Entities.Task
                {
                    Name = taskName,
                    ProjectId = projectId,
                    IsActive = true,
                    WorkspaceId = workspaceLocalId,
                    At = currentTimeProvider(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                db.Tasks.Add(task);
                // Tracked locally for the same duplicate check as projects within one batch.
                existingTasks.Add(task);

                long getProjectId()
                {
                    var projectName = entity.ProjectName;
                    var clientId = getExistingClientId(entity.ClientName, existingClients);
                    return existingProjects.First(project => project.Name.ToLower() == projectName.ToLower() && project.ClientId == clientId).Id;
                }
            }

            db.SaveChanges();
        }

        /// <summary>
        /// Returns workspace tasks whose lowercased name appears in the batch, regardless of
        /// project; callers compare ProjectId themselves.
        /// </summary>
        private ImmutableList<Weldeza.Storage.EntityFramework.Entities.Task> getExistingTasks(WeldezaDatabase db)
        {
            var lowercaseTaskNames = importEntities
                .Where(containsTask)
                .Select(entity => entity.TaskName)
                .Select(task => task.ToLower())
                .Distinct();

            return db.Tasks
                .Where(task => task.WorkspaceId == workspaceLocalId)
                .Where(task => lowercaseTaskNames.Contains(task.Name.ToLower()))
                .ToImmutableList();
        }

        private bool containsTask(ImportedTimeEntryDto entity) =>
            !string.IsNullOrWhiteSpace(entity.TaskName)
            && !string.IsNullOrWhiteSpace(entity.ProjectName);

        private void importTimeEntries(WeldezaDatabase db)
        {
            var existingClients = getExistingClients(db).ToDictionary(client => client.Name.ToLower(), client => client.Id);

            var existingProjects = getExistingProjects(db);

            var existingTasks = getExistingTasks(db);

            var existingTags = getExistingTags(db);

            foreach (var entity in importEntities)
            {
                // Records lacking a start date, start time or duration create no time entry,
                // though their tags, client, project and task were still imported above.
                if (!containsTimeEntry(entity))
                    continue;

                var projectId = getProjectId(entity.ProjectName, entity.ClientName);
                var taskId = getTaskId(entity.TaskName, entity.ProjectName, entity.ClientName);

                var dateTime = entity.StartDate.Value.ToDateTime(entity.StartTime.Value);

                // This uses the machine's UTC offset that applied on the record's own date.
                var offset = TimeZoneInfo.Local.GetUtcOffset(dateTime);

                var taskEntity = new TimeEntry
                {
                    WorkspaceId = workspaceLocalId,
                    ProjectId = projectId,
                    TaskId = taskId,
                    Start = new DateTimeOffset(dateTime, offset),
                    Duration = (long)entity.Duration.Value.TotalSeconds,
                    Description = entity.Description ?? "",
                    IsBillable = entity.IsBillable ?? false,
                    SyncStatus = SyncStatus.SyncNeeded
                };

                // Matched against tags loaded once before the loop, which include those saved by
                // importTags.
                var tags = getTagsToAdd(entity);
                taskEntity.Tags.AddRange(tags);

                db.TimeEntries.Add(taskEntity);

                ImmutableList<Tag> getTagsToAdd(ImportedTimeEntryDto importEntity)
                {
                    // A record with no tag names gets no tags; names that match no loaded tag are
                    // ignored.
                    var tagNames = (importEntity.TagNames ?? Enumerable.Empty<string>())
                                        .Select(tag => tag.ToLower());

                    return existingTags
                        .Where(tag => tagNames.Contains(tag.Name.ToLower()))
                        .ToImmutableList();
                }

                long? getProjectId(string projectName, string clientName)
                {
                    if (string.IsNullOrWhiteSpace(projectName))
                        return null;

                    var clientId = getExistingClientId(clientName, existingClients);
                    // FirstOrDefault leaves the project empty, rather than throwing, when no
                    // project matches the name and client.
                    return existingProjects.FirstOrDefault(project => project.Name.ToLower() == projectName.ToLower() && project.ClientId == clientId)?.Id;
                }

                long? getTaskId(string taskName, string projectName, string clientName)
                {
                    if (string.IsNullOrWhiteSpace(taskName))
                        return null;

                    // The task's project is re-derived from the record's names, so a task is found
                    // only under the same project and client it was created with.
                    var projectId = getProjectId(projectName, clientName);
                    return existingTasks.FirstOrDefault(task => task.Name.ToLower() == taskName.ToLower() && task.ProjectId == projectId)?.Id;
                }
            }

            // All time entries of the batch are written in this one save.
            db.SaveChanges();
        }

        private bool containsTimeEntry(ImportedTimeEntryDto entity)
            => entity.StartDate.HasValue && entity.StartTime.HasValue && entity.Duration.HasValue;

        /// <summary>
        /// Drops blank names and lowercases the rest, then loads rows of the given type in this
        /// workspace whose lowercased Name is in that set.
        /// </summary>
        private ImmutableList<TDatabaseEntity> getExisting<TDatabaseEntity>(WeldezaDatabase db, IEnumerable<string> names)
            where TDatabaseEntity : class, IServerEntity, IUniqueNameEntity, IWorkspaceRelatedEntity
        {
            var lowercaseNames = names
                .WhereNot(string.IsNullOrWhiteSpace)
                .Select(name => name.ToLower())
                .Distinct();

            return db
                .Set<TDatabaseEntity>()
                    .Where(entity => entity.WorkspaceId == workspaceLocalId)
                    .Where(entity => lowercaseNames.Contains(entity.Name.ToLower()))
                .ToImmutableList();
        }

        /// <summary>
        /// A blank client name means no client and yields null; any other name must be a key in the
        /// dictionary, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static long? getExistingClientId(string clientName, Dictionary<string, long> clients)
            => string.IsNullOrWhiteSpace(clientName)
                ? null
                : clients[clientName.ToLower()];
    }
}
