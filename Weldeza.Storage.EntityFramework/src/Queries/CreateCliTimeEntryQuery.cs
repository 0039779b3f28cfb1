/*
 * Creates a running time entry from command-line input that names its workspace, organization,
 * project, client, task and tags instead of giving ids. ExecuteQuery stops any running entry, then
 * needs the single local user to have a server id and a default workspace, and resolves the
 * workspace from the names. The match helpers then fill project, task, tags and billable flag on
 * the new entity before it is saved and reloaded with its related data. Null is returned when the
 * user lacks those ids or the workspace cannot be resolved, and both checks come after the stop
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Task = Weldeza.Storage.EntityFramework.Entities.Task;
using User = Weldeza.Storage.EntityFramework.Entities.User;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class CreateCliTimeEntryQuery : StopRunningTimeEntriesQueryBase
    {
        private readonly CreateCliTimeEntryDto timeEntry;
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly DefaultProjectSettings defaultProjectSettings;
        private readonly TimeEntryStartOrigin? startOrigin;

        public CreateCliTimeEntryQuery(
            DbQueryContext context,
            CreateCliTimeEntryDto timeEntry,
            DefaultProjectSettings defaultProjectSettings,
            TimeEntryStartOrigin? startOrigin,
            CurrentTimeProvider getCurrentTime)
            : base(context)
        {
            this.timeEntry = timeEntry;
            this.getCurrentTime = getCurrentTime;
            this.defaultProjectSettings = defaultProjectSettings;
            this.startOrigin = startOrigin;
        }

        protected override TimeEntry ExecuteQuery()
        {
            var now = getCurrentTime();

            using (var db = CreateDbContext())
            {
                StopPotentiallyRunningTimeEntries(db, now);

                // Single expects exactly one user row and throws if there are none or several.
                var user = db.Users.Single();
                if (user.ServerId == null || user.DefaultWorkspaceId == null)
                {
                    return null;
                }

                // Null here means a named organization was not found, or a lookup matched more
                // than one row.
                var workspaceId = resolveWorkspaceId(timeEntry.Workspace, timeEntry.Organization, user.DefaultWorkspaceId.Value, db);
                if (workspaceId == null)
                {
                    return null;
                }

                // Start comes from the input rather than the clock, while At records the creation
                // time; Duration is not set.
                var dbTimeEntry = new Entities.TimeEntry
                {
                    At = now,
                    UserServerId = user.ServerId.Value,
                    SyncStatus = SyncStatus.SyncNeeded,
                    Description = timeEntry.Description,
                    WorkspaceId = workspaceId.Value,
                    Start = timeEntry.Start,
                    StartOrigin = startOrigin
                };

                // matchBillable reads ProjectId, so project matching has to run before it.
                matchProjectAndTask(dbTimeEntry, workspaceId.Value, db);
                matchTags(dbTimeEntry, workspaceId.Value, db);
                matchBillable(dbTimeEntry, db);

                db.TimeEntries.Add(dbTimeEntry);
                db.SaveChanges();

                return ModelMapping.ProjectTo<TimeEntry>(
                    db.TimeEntries
                      .Include(te => te.Workspace.Organization)
                      .Include(te => te.Project.Client)
                      .Include(te => te.Task)
                      .Include(te => te.Tags)
                      .WithLocalId(dbTimeEntry.Id));
            }
        }

        /// <summary>
        /// A blank workspace name gives the default workspace. Without an organization name, the
        /// workspace is looked up by name across all workspaces; with one, it is looked up only
        /// inside that organization, and an unknown organization gives null. A workspace name with
        /// no match falls back to the default, so "Ops" with no such workspace returns
        /// defaultWorkspaceId. The catch turns exceptions, such as SingleOrDefault finding two
        /// matches, into null.
        /// </summary>
        private long? resolveWorkspaceId(string workspaceName, string organizationName, long defaultWorkspaceId, WeldezaDatabase db)
        {
            if (string.IsNullOrWhiteSpace(timeEntry.Workspace)) return defaultWorkspaceId;

            try
            {
                if (string.IsNullOrWhiteSpace(organizationName))
                {
                    var workspace = db.Workspaces.SingleOrDefault(c => c.Name == workspaceName);
                    return workspace?.Id ?? defaultWorkspaceId;
                }

                var organization = db.Organizations
                    .Include(org => org.Workspaces)
                    .SingleOrDefault(o => o.Name == organizationName);

                if (organization is null)
                    return null;

                var organizationWorkspace = organization.Workspaces.SingleOrDefault(c => c.Name == workspaceName);
                return organizationWorkspace?.Id ?? defaultWorkspaceId;
            }
            catch
            {
                return null;
            }
        }

        private void matchProjectAndTask(Entities.TimeEntry dbTimeEntry, long workspaceId, WeldezaDatabase db)
        {
            // With no project name and no default project id, project and task stay unset.
            if (string.IsNullOrWhiteSpace(timeEntry.ProjectName) && (defaultProjectSettings == null || defaultProjectSettings.ProjectId == null)) return;

            // A blank project name takes the default project and task ids as they are, without
            // checking them against the workspace.
            if (string.IsNullOrWhiteSpace(timeEntry.ProjectName))
            {
                dbTimeEntry.ProjectId = defaultProjectSettings.ProjectId;
                dbTimeEntry.TaskId = defaultProjectSettings.TaskId;
                return;
            }

            var clientIdProvided = !string.IsNullOrWhiteSpace(timeEntry.ClientName);
            // Without a client name clientId stays null, so the query below matches only projects
            // that have no client.
            long? clientId = clientIdProvided ? findClientId(timeEntry.ClientName, workspaceId, db) : null;

            // A named client that does not exist in this workspace leaves the entry without a
            // project or task.
            if (clientIdProvided && clientId == null) return;

            var project = db.Projects.Where(p => p.WorkspaceId == workspaceId)
                                     .Where(p => p.ClientId == clientId)
                                     .SingleOrDefault(p => p.Name == timeEntry.ProjectName);

            // An unmatched project name leaves ProjectId null rather than failing the creation.
            dbTimeEntry.ProjectId = project?.Id;

            if (project == null) return;

            // The task is matched by name only within the found project, and no match leaves
            // TaskId null.
            var task = db.Tasks.Where(t => t.ProjectId == project.Id).SingleOrDefault(t => t.Name == timeEntry.TaskName);

            dbTimeEntry.TaskId = task?.Id;
        }

        private long? findClientId(string clientName, long workspaceId, WeldezaDatabase db)
            => db.Clients.SingleOrDefault(c => c.WorkspaceId == workspaceId && c.Name == clientName)?.Id;

        private void matchTags(Entities.TimeEntry dbTimeEntry, long workspaceId, WeldezaDatabase db)
        {
            // A null list adds no tags, and names with no tag in this workspace are ignored.
            var tagNames = timeEntry.TagNames ?? Enumerable.Empty<string>();
            var tags = db.Tags.Where(t => t.WorkspaceId == workspaceId)
                              .Where(t => tagNames.Contains(t.Name))
                              .ToList();

            dbTimeEntry.Tags.AddRange(tags);
        }

        /// <summary>
        /// An explicit input value wins; otherwise the matched project's IsBillable is copied, and
        /// with no project the entry is not billable. For example, IsBillable null with a billable
        /// project gives true.
        /// </summary>
        private void matchBillable(Entities.TimeEntry dbTimeEntry, WeldezaDatabase db)
        {
            if (timeEntry.IsBillable != null)
            {
                dbTimeEntry.IsBillable = timeEntry.IsBillable.Value;
                return;
            }

            if (dbTimeEntry.ProjectId != null)
            {
                var project = db.Projects.FirstOrDefault(p => p.Id == dbTimeEntry.ProjectId);
                dbTimeEntry.IsBillable = project?.IsBillable ?? false;
                return;
            }

            dbTimeEntry.IsBillable = false;
        }
    }
}
