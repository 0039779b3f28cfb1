/*
 * Counts the rows still waiting to sync for tags, clients, projects, tasks and time entries. It
 * uses one context under one lock, so no other query changes the data between counts.
 */
using System;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using DatabaseClient = Entities.Client;
    using DatabaseProject = Entities.Project;
    using DatabaseTag = Entities.Tag;
    using DatabaseTask = Entities.Task;
    using DatabaseTimeEntry = Entities.TimeEntry;

    internal sealed class GetUnsyncedEntitiesQuery : DbQuery<EntitiesCount>
    {
        public GetUnsyncedEntitiesQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override EntitiesCount ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // The arguments are positional, so their order must match EntitiesCount's
                // constructor.
                return new EntitiesCount(
                    getUnsyncedEntitiesCount<DatabaseTag>(db),
                    getUnsyncedEntitiesCount<DatabaseClient>(db),
                    getUnsyncedEntitiesCount<DatabaseProject>(db),
                    getUnsyncedEntitiesCount<DatabaseTask>(db),
                    getUnsyncedEntitiesCount<DatabaseTimeEntry>(db));
            }
        }

        /// <summary>
        /// Count runs on the queryable set, so Entity Framework counts the rows in the database
        /// without loading them.
        /// </summary>
        private int getUnsyncedEntitiesCount<TDbEntity>(WeldezaDatabase db)
            where TDbEntity : class, Entities.IDatabaseSyncable
            => db.Set<TDbEntity>().Count(e => e.SyncStatus != SyncStatus.InSync);
    }
}
