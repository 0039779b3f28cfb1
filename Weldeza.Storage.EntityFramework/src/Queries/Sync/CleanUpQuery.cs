/*
 * Prunes the local database inside one transaction that spans several saves. Old synced time
 * entries go first, then duplicate named projects, clients and tags, then deleted favorites and
 * time entries that have no server id. After that, data tied to inaccessible workspaces is removed
 * with retries. Each step saves on its own, so later queries see the rows that earlier steps left
 * behind.
 */
using System;
using System.Linq;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Models;
using Microsoft.EntityFrameworkCore;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    using Weldeza.Storage.EntityFramework.Entities;
    internal class CleanUpQuery : DbQuery<Unit>
    {
        private const int weeksCount = 8;
        /// <summary>
        /// 7 days per week times 8 weeks gives a cutoff of 56 days.
        /// </summary>
        private const int oldEntriesAgeInDays = 7 * weeksCount;
        /// <summary>
        /// Upper bound on passes of attemptCleanup that Retry.Action may run.
        /// </summary>
        private const int maxAttempts = 5;

        private readonly CurrentTimeProvider getCurrentTime;

        public CleanUpQuery(DbQueryContext context, CurrentTimeProvider getCurrentTime) : base(context)
        {
            this.getCurrentTime = getCurrentTime;
        }

        protected override Unit ExecuteQuery()
        {
            // The context is disposed when the block ends. If any step throws before
            // CommitMultiSaveTransaction, the commit line is never reached.
            using (var db = CreateDbContext())
            {
                db.StartMultiSaveTransaction();
                deleteOldEntries(db);
                deleteDuplicateEntities(db);
                deleteLocalOnlyEntities(db);
                // The removal chain is repeated while any workspace is still flagged inaccessible,
                // up to maxAttempts passes.
                Retry.Action(context => attemptCleanup(db, context), maxAttempts, false);
                db.CommitMultiSaveTransaction();
                return Unit.Default;
            }
        }

        /// <summary>
        /// Children are removed before their parents because each parent filter requires its child
        /// collections to be empty. This way, in a single pass, projects can qualify once their
        /// tasks are gone, and workspaces once everything under them is gone.
        /// </summary>
        private void attemptCleanup(WeldezaDatabase db, Retry.IContext context)
        {
            // Once no inaccessible workspace remains, context.StopRetrying is called and the pass
            // returns before any delete step runs.
            if (!hasInaccessibleWorkspaces(db))
            {
                context.StopRetrying();
                return;
            }
            deleteInaccessibleTimeEntries(db);
            deleteInaccessibleTags(db);
            deleteInaccessibleTasks(db);
            deleteInaccessibleProjects(db);
            deleteInaccessibleClients(db);
            deleteInaccessibleFavorites(db);
            deleteInaccessibleWorkspaces(db);
            deleteInaccessibleOrganizations(db);
        }

        private void deleteOldEntries(WeldezaDatabase db)
        {
            // With a cutoff of 56 days, an entry that started 57 days ago falls below the
            // threshold, while one from 55 days ago is kept. Entries still waiting to sync are
            // kept whatever their age.
            var threshold = getCurrentTime() - TimeSpan.FromDays(oldEntriesAgeInDays);
            
            db.TimeEntries
                .Where(te => te.Start < threshold)
                .Where(te => te.SyncStatus == SyncStatus.InSync)
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static bool hasInaccessibleWorkspaces(WeldezaDatabase db)
        {
            // This matches any inaccessible workspace, including ones whose children block their
            // deletion, so such rows keep the retry going until the attempts run out.
            return db.Workspaces.Any(ws => ws.IsInaccessible);
        }

        private static void deleteInaccessibleTimeEntries(WeldezaDatabase db)
        {
            db.TimeEntries
                .Where(te => te.Workspace.IsInaccessible)
                .Where(te => te.SyncStatus == SyncStatus.InSync)
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleTags(WeldezaDatabase db)
        {
            // A tag that is still attached to any time entry is kept, for example one used by an
            // entry that is not in sync.
            db.Tags
                .Where(tag => tag.Workspace.IsInaccessible)
                .Where(tag => tag.SyncStatus == SyncStatus.InSync)
                .Where(tag => !tag.TimeEntries.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleTasks(WeldezaDatabase db)
        {
            db.Tasks
                .Where(task => task.Workspace.IsInaccessible)
                .Where(task => task.SyncStatus == SyncStatus.InSync)
                .Where(task => !task.TimeEntries.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleProjects(WeldezaDatabase db)
        {
            // A project qualifies only with no time entries and no tasks, which the two earlier
            // steps of the same pass may have just removed.
            db.Projects
                .Where(project => project.Workspace.IsInaccessible)
                .Where(project => project.SyncStatus == SyncStatus.InSync)
                .Where(project => !project.TimeEntries.Any())
                .Where(project => !project.Tasks.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleClients(WeldezaDatabase db)
        {
            // A client is removed only after all of its projects are gone.
            db.Clients
                .Where(client => client.Workspace.IsInaccessible)
                .Where(client => client.SyncStatus == SyncStatus.InSync)
                .Where(client => !client.Projects.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleFavorites(WeldezaDatabase db)
        {
            db.Favorites
                .Where(favorite => favorite.Workspace.IsInaccessible)
                .Where(favorite => favorite.SyncStatus == SyncStatus.InSync)
                .Where(favorite => !favorite.Tags.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleWorkspaces(WeldezaDatabase db)
        {
            // A workspace stays while any of its six child collections still holds a row.
            db.Workspaces
                .Where(workspace => workspace.IsInaccessible)
                .Where(workspace => workspace.SyncStatus == SyncStatus.InSync)
                .Where(workspace => !workspace.TimeEntries.Any())
                .Where(workspace => !workspace.Projects.Any())
                .Where(workspace => !workspace.Tasks.Any())
                .Where(workspace => !workspace.Clients.Any())
                .Where(workspace => !workspace.Tags.Any())
                .Where(workspace => !workspace.Favorites.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteInaccessibleOrganizations(WeldezaDatabase db)
        {
            // An organization goes last, once it has no workspaces left.
            db.Organizations
                .Where(organization => organization.IsInaccessible)
                .Where(organization => organization.SyncStatus == SyncStatus.InSync)
                .Where(organization => !organization.Workspaces.Any())
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        /// <summary>
        /// Sometimes, there are multiple entities with the same unique name.
        /// That stems from the fact that we generate entites locally (e.g. when importing from another weldeza app).
        /// It's very hard to track all possible wysts, so this is a catch-all. 
        /// </summary>
        private static void deleteDuplicateEntities(WeldezaDatabase db)
        {
            deleteDuplicateEntities<Project>(db);
            deleteDuplicateEntities<Client>(db);
            deleteDuplicateEntities<Tag>(db);
        }

        /// <summary>
        /// Example of the selection: a group with ids 4 (InSync), 7 and 9 (both SyncNeeded) marks 7
        /// and 9 for deletion. If all three are SyncNeeded, the lowest id, 4, is skipped and kept,
        /// and 7 and 9 are marked.
        /// </summary>
        private static void deleteDuplicateEntities<TDatabaseEntity>(WeldezaDatabase db)
            where TDatabaseEntity : class, IWorkspaceRelatedEntity, IDatabaseSyncable, IUniqueNameEntity, new()
        {
            var dbset = db.Set<TDatabaseEntity>();
            // AsEnumerable loads every row of the set into memory, so grouping by name and
            // workspace happens on the client. AsNoTracking keeps these reads out of the change
            // tracker.
            var duplicateGroups = dbset
                .AsNoTracking()
                .AsEnumerable()
                .GroupBy(e => new { e.Name, e.WorkspaceId })
                .Where(group => group.Count() > 1);

            // Within a group sharing a name and workspace, only rows still waiting to sync are
            // marked, except one of them when no row of the group is in sync. Rows already in
            // sync keep their place.
            duplicateGroups.Select(group => group
                .Where(e => e.SyncStatus == SyncStatus.SyncNeeded)
                .OrderBy(e => e.Id)
                .Skip(group.Any(e => e.SyncStatus != SyncStatus.SyncNeeded) ? 0 : 1)
                .Select(e => e.Id))
                .Flatten()
                .MarkForDeletion<TDatabaseEntity>(db);

            db.SaveChanges();
        }

        private void deleteLocalOnlyEntities(WeldezaDatabase db)
        {
            deleteLocalOnlyTimeEntries(db);
            deleteLocalOnlyFavorites(db);
        }

        private void deleteLocalOnlyFavorites(WeldezaDatabase db)
        {
            // Favorites with no server id that are flagged deleted are removed whatever their sync
            // status.
            db.Favorites
                .Where(te => te.ServerId == null)
                .Where(te => te.IsDeleted)
                .MarkForDeletion(db);

            db.SaveChanges();
        }

        private static void deleteLocalOnlyTimeEntries(WeldezaDatabase db)
        {
            // Time entries follow the same rule as favorites: no server id plus the deleted flag
            // is enough.
            db.TimeEntries
                .Where(te => te.ServerId == null)
                .Where(te => te.IsDeleted)
                .MarkForDeletion(db);

            db.SaveChanges();
        }
    }
}
