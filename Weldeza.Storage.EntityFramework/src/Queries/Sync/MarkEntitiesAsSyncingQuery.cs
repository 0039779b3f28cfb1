/*
 * Builds a sync push request from pending local changes and flags the matching stored rows as
 * syncing, using one database context and one save. The pending-entities reader runs first, and
 * the caller's factory turns its result into the request. Each non-null section of that request
 * then decides which entity set gets flagged. Preferences and user are flagged as single rows,
 * while the collection sets are flagged only for the server ids carried in their push actions'
 * modification metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Weldeza.Shared.Ensure;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    /// <summary>
    /// Makes the push request of what waits to be pushed and marks each stored record it names as
    /// syncing, in one save, so the local changes can be matched up once the server replies. The
    /// read and the marking are one query, so no edit falls between them.
    /// </summary>
    internal class MarkEntitiesAsSyncingQuery<TRequest> : DbQuery<TRequest>
        where TRequest : ISyncPushRequest
    {
        /// <summary>
        /// Reader for what waits to be pushed, created from the same query context this query was
        /// given.
        /// </summary>
        private readonly PreparePushRequestEntitiesQuery pending;
        /// <summary>
        /// Caller-supplied mapping from the pending entities to the request type; the query returns
        /// exactly what this produces.
        /// </summary>
        private readonly Func<PushRequestEntities, TRequest> prepareRequest;

        public MarkEntitiesAsSyncingQuery(DbQueryContext context, Func<PushRequestEntities, TRequest> prepareRequest)
            : base(context)
        {
            Argument.IsNotNull(context, nameof(context));
            Argument.IsNotNull(prepareRequest, nameof(prepareRequest));

            pending = new PreparePushRequestEntitiesQuery(context);
            this.prepareRequest = prepareRequest;
        }

        protected override TRequest ExecuteQuery()
        {
            // The request is built first because its non-null sections select which sets are
            // flagged below; a null section leaves that set untouched.
            var request = prepareRequest(pending.Read());
            using (var db = CreateDbContext())
            {
                if (request.Preferences != null)
                    prepareSingletonForSyncing<Preferences>(db);

                if (request.User != null)
                    prepareSingletonForSyncing<User>(db);

                if (request.Favorites != null)
                    processFavorites(db, request.Favorites);

                if (request.TimeEntries != null)
                    processTimeEntries(db, request.TimeEntries);

                if (request.Goals != null)
                    processGoals(db, request.Goals);

                if (request.Projects != null)
                    processProjects(db, request.Projects);

                if (request.ProjectPins != null)
                    processProjects(db, request.ProjectPins);

                // One save persists every flag set above; nothing is written to the database
                // before this call.
                db.SaveChanges();
                return request;
            }
        }

        private void processFavorites(WeldezaDatabase db, IEnumerable<IPushAction> actions)
        {
            // For favorites only Delete actions are turned into ids to flag; every other action
            // type is ignored here, unlike the other sets, which also take updates.
            var modificationIds = actions
                .Where(action => action.Type == ActionType.Delete)
                .Select(action => action.Meta as ModificationMeta)
                .Select(meta => meta.Id);
            prepareForSyncing<Favorite>(db, modificationIds);
        }

        private void processTimeEntries(WeldezaDatabase db, IEnumerable<IPushAction> actions)
        {
            // Update and Delete actions contribute their modification ids; for actions Create,
            // Update(id 7) and Delete(id 9), only rows with server ids 7 and 9 are flagged.
            var modificationIds = actions
                .Where(action => action.Type == ActionType.Update || action.Type == ActionType.Delete)
                .Select(action => action.Meta as ModificationMeta)
                .Select(meta => meta.Id);
            prepareForSyncing<TimeEntry>(db, modificationIds);
        }

        private void processGoals(WeldezaDatabase db, IEnumerable<IPushAction> actions)
        {
            var modificationIds = actions
                .Where(action => action.Type == ActionType.Update || action.Type == ActionType.Delete)
                .Select(action => action.Meta as ModificationMeta)
                .Select(meta => meta.Id);

            prepareForSyncing<Goal>(db, modificationIds);
        }

        private void processProjects(WeldezaDatabase db, IEnumerable<IPushAction> actions)
        {
            var modificationIds = actions
                .Where(action => action.Type == ActionType.Update || action.Type == ActionType.Delete)
                .Select(action => action.Meta as ModificationMeta)
                .Select(meta => meta.Id);

            prepareForSyncing<Project>(db, modificationIds);
        }

        /// <summary>
        /// Single throws unless the set holds exactly one row, so the singleton must already be
        /// stored.
        /// </summary>
        private static void prepareSingletonForSyncing<T>(WeldezaDatabase database)
            where T : class, ISyncUpdatable
           => database.Set<T>().Single().PrepareForSyncing();

        /// <summary>
        /// Rows whose server id is not in ids stay unchanged; AsEnumerable loads the matching rows
        /// so each can be flagged in memory before the single save.
        /// </summary>
        private static void prepareForSyncing<T>(WeldezaDatabase database, IEnumerable<long> ids)
           where T : class, ISyncUpdatable, IServerEntity
           => database.Set<T>().WhereServerIdIn(ids).AsEnumerable().ForEach(entity => entity.PrepareForSyncing());
    }
}
