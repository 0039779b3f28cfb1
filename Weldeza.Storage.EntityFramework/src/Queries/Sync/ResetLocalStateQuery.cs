/*
 * Rebuilds local sync state from a full pull response. First, inside one multi-save transaction,
 * every Workspace is flagged as inaccessible and every Tag, Client, Project, Task and TimeEntry
 * whose SyncStatus is InSync is removed. Then the response goes through PullResponseProcessor,
 * with a fresh transient cache and the SyncApiAll origin. Rows in any other sync status are kept,
 * so pending local edits survive the reset.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework.Entities;
using System.Reactive;
using System.Linq;
using Weldeza.Shared.Extensions;
using static Weldeza.Shared.Ensure.Argument;
using static Weldeza.Shared.Models.Sync.ISyncPullResponse;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    internal class ResetLocalStateQuery : DbQuery<Unit>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly ISyncPullResponse response;

        public ResetLocalStateQuery(
            DbQueryContext context,
            CurrentTimeProvider currentTimeProvider,
            ISyncPullResponse response) : base(context)
        {
            IsNotNull(context, nameof(context));
            IsNotNull(currentTimeProvider, nameof(currentTimeProvider));
            IsNotNull(response, nameof(response));

            this.getCurrentTime = currentTimeProvider;
            this.response = response;
        }

        protected override Unit ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // Pruning has to finish before the response is processed; otherwise rows written
                // from the response could be InSync and get removed along with the old copies.
                pruneInSyncEntities(db);

                // The cache starts empty and shares this context, so its lookups see the database
                // as it stands after pruning.
                var transientCache = new SyncTransientEntitiesCache(db);
                var pullResponseProcessor = new PullResponseProcessor(db, transientCache, getCurrentTime, Origin.SyncApiAll);
                pullResponseProcessor.Process(response);

                return Unit.Default;
            }
        }

        private void pruneInSyncEntities(WeldezaDatabase db)
        {
            db.StartMultiSaveTransaction();
            markAllWorkspacesAsInaccessible(db);

            removeAllInSync<Tag>(db);
            removeAllInSync<Client>(db);
            removeAllInSync<Project>(db);
            removeAllInSync<Entities.Task>(db);
            removeAllInSync<TimeEntry>(db);

            db.CommitMultiSaveTransaction();
        }

        private static void markAllWorkspacesAsInaccessible(WeldezaDatabase db)
        {
            // Workspaces are flagged rather than deleted, and the flag is saved at once, within
            // the transaction started by the caller.
            db.Workspaces.ForEach(ws => ws.IsInaccessible = true);
            db.SaveChanges();
        }
        private static void removeAllInSync<TEntity>(WeldezaDatabase db)
            where TEntity : class, IEntity, IDatabaseSyncable, new()
        {
            db.Set<TEntity>()
              .Where(e => e.SyncStatus == SyncStatus.InSync)
              .MarkForDeletion(db);

            db.SaveChanges();
        }
    }
}
