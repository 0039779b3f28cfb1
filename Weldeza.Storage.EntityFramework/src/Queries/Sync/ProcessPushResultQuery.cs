/*
 * Applies the server's answers to a sync push to the local database, all inside one multi-save
 * transaction that is committed only after every step has run. The preferences and user singletons
 * are handled first, then each entity collection in a fixed order, and finally time entry
 * invitations and project pins. Every collection step shares the same database context and
 * transient id cache, so mappings registered by an earlier step are available to later ones.
 * Before they are applied, time entry results are filtered: negative durations, running entries
 * that start in the future, and creates whose server id is already stored are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;

using EntityPreferences = Weldeza.Storage.EntityFramework.Entities.Preferences;
using EntityTimeEntry = Weldeza.Storage.EntityFramework.Entities.TimeEntry;
using EntityTask = Weldeza.Storage.EntityFramework.Entities.Task;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    /// <summary>
    /// The result carries no data; its effect is the set of writes made in ExecuteQuery.
    /// </summary>
    internal class ProcessPushResultQuery : DbQuery<Unit>
    {
        /// <summary>
        /// Read only when a running time entry, one with no duration, is checked, so that a start
        /// later than now can be filtered out.
        /// </summary>
        private readonly CurrentTimeProvider getCurrentTime;
        /// <summary>
        /// Holds one result list per entity type; the singleton results may be null, in which case
        /// nothing is written for that type.
        /// </summary>
        private readonly ISyncPushResponse pushResponse;

        public ProcessPushResultQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, ISyncPushResponse pushResponse)
            : base(context)
        {
            Ensure.Argument.IsNotNull(context, nameof(context));
            Ensure.Argument.IsNotNull(currentTimeProvider, nameof(currentTimeProvider));
            Ensure.Argument.IsNotNull(pushResponse, nameof(pushResponse));

            getCurrentTime = currentTimeProvider;
            this.pushResponse = pushResponse;
        }

        protected override Unit ExecuteQuery()
        {
            // One context is used by every step so that tracked entities and the cache stay
            // consistent; it is disposed when the method returns.
            using var db = CreateDbContext();

            // This needs to be done in order to avoid having the database locked.
            // This is also used to fix an issue with the Android SQLite native library crashing when performing several write instructions.
            // I.e, this keeps all database updates inside a single write instruction, instead of 1 write per entity.
            db.StartMultiSaveTransaction();

            // Object creation ids, which are not stored by the server, cannot be directly mapped after creating an object.
            // Instead of being stored, they require us to keep track of them in order to be able to map them after creation.
            var transientIdsCache = new SyncTransientEntitiesCache(db);
            
            // Singletons are found with Single rather than by id, so they do not need the
            // transient id cache.
            processSingletonPushResult<INetworkingPreferences, Entities.Preferences>(db, pushResponse.Preferences);
            processSingletonPushResult<INetworkingUser, Entities.User>(db, pushResponse.User);

            // Each call registers its server-id lookups in the shared cache before applying
            // results, so later calls can read mappings added by earlier ones.
            processPushActionsResults<INetworkingWorkspace, Entities.Workspace>(db, transientIdsCache, pushResponse.Workspaces);
            processPushActionsResults<INetworkingTag, Entities.Tag>(db, transientIdsCache, pushResponse.Tags);
            processPushActionsResults<INetworkingClient, Entities.Client>(db, transientIdsCache, pushResponse.Clients);
            processPushActionsResults<INetworkingProject, Entities.Project>(db, transientIdsCache, pushResponse.Projects);
            processPushActionsResults<INetworkingTask, Entities.Task>(db, transientIdsCache, pushResponse.Tasks);
            // Favorites are loaded with their tags included, so the tag collection is populated
            // when results are applied.
            processPushActionsResults<INetworkingFavorite, Entities.Favorite>(db,
                transientIdsCache,
                pushResponse.Favorites,
                favorites => favorites.Include(te => te.Tags));
            processPushActionsResults<INetworkingGoal, Entities.Goal>(db,
                    transientIdsCache,
                    pushResponse.Goals,
                    getGoals);

            // These are the server ids of stored time entries, read once before the time entry
            // results are applied and kept in a set for fast lookups in isNotDuplicate.
            var serverIds = db.TimeEntries
                .Where(te => te.ServerId.HasValue)
                .Select(te => te.ServerId.Value)
                .ToImmutableHashSet();

            // A result filtered out here never reaches processPushActionsResults, so its local
            // entity is neither updated nor marked failed. For example, a payload with Duration -5
            // is dropped.
            var timeEntriesToSave = pushResponse.TimeEntries
                .Where(hasNonNegativeDuration)
                .Where(te => isNotDuplicate(te, serverIds))
                .ToImmutableList();

            processPushActionsResults<INetworkingTimeEntry, EntityTimeEntry>(db,
                transientIdsCache,
                timeEntriesToSave,
                getTimeEntriesWithTagsAndInvitees);

            // The sharing of time entries must be done after pushing the time entries
            // as otherwise it will not have any time entries to share.
            processSharedTimeEntryInvitations(db, pushResponse.TimeEntryInvitations);

            // Projects were already saved in their own step, so pin results are applied on top of
            // those changes.
            processProjectPins(db, pushResponse.ProjectPins);

            // This commits the transaction in all platforms.
            // Successive SaveChanges() calls only commit the transaction on Android.
            db.CommitMultiSaveTransaction();

            return Unit.Default;
        }
        
        /// <summary>
        /// Tags and invitees are included so that both collections are loaded when time entry
        /// results are merged.
        /// </summary>
        private IQueryable<EntityTimeEntry> getTimeEntriesWithTagsAndInvitees(IQueryable<EntityTimeEntry> timeEntries)
            => timeEntries.Include(te => te.Tags).Include(te => te.Invitees);
        
        private IQueryable<Goal> getGoals(IQueryable<Goal> goals)
            => goals
                .Include(g => g.Tags)
                .Include(g => g.Projects)
                .Include(g => g.Tasks);
        
        /// <summary>
        /// A null result means this type was not pushed and nothing is touched. An error records
        /// its default message on the singleton without saving, so that change is written by the
        /// next SaveChanges on this shared context.
        /// </summary>
        private static void processSingletonPushResult<TEntity, TDatabaseEntity>(
            WeldezaDatabase db,
            IActionResult<TEntity>? result)
            where TDatabaseEntity : class, ISyncUpdatable
        {
            if (result is null) return;

            // Single throws if the table has zero rows or more than one.
            var singleton = db.Set<TDatabaseEntity>().Single();
            
            if (result is ErrorResult<TEntity> errorResult)
            {
                singleton.PushFailed(errorResult.ErrorMessage.DefaultMessage);
            }
            else
            {
                singleton.UpdateSucceeded();
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Matches each action result to a stored entity and applies it. Creates are found by local
        /// id, and updates and deletes by server id. customQueryRetrieval lets a caller add
        /// Includes to both lookups; when it is omitted, the query is used unchanged.
        /// </summary>
        private static void processPushActionsResults<TEntity, TDatabaseEntity>(
            WeldezaDatabase db,
            SyncTransientEntitiesCache cache,
            ImmutableList<IEntityActionResult<TEntity>> actions,
            Func<IQueryable<TDatabaseEntity>, IQueryable<TDatabaseEntity>>? customQueryRetrieval = null)
            where TDatabaseEntity : class, ISyncPushable, IServerEntity, ISyncable<TEntity>
        {
            customQueryRetrieval ??= query => query;
            // For example, Create(7), Update(42) and Delete(43) give localIds [7] and serverIds
            // [42, 43].
            var (localIds, serverIds) = EntityActionResultIds.From(actions);

            // ToDictionary throws if two loaded rows share a key.
            var databaseEntitiesById = db.Set<TDatabaseEntity>()
                .Apply(customQueryRetrieval)
                .WhereLocalIdIn(localIds)
                .ToDictionary(e => e.Id);

            var serverRetrievedDatabaseEntitiesById = db.Set<TDatabaseEntity>()
                .Apply(customQueryRetrieval)
                .WhereServerIdIn(serverIds)
                .ToDictionary(e => e.ServerId!.Value);

            // Entities found by server id are registered before any result is applied, so
            // SaveSyncResult calls in this step and in later steps can map those server ids.
            cache.AddServerIdToLocalIdMappings(serverRetrievedDatabaseEntitiesById);

            foreach (var actionResult in actions)
            {
                var databaseEntity = getDatabaseEntity(actionResult, databaseEntitiesById, serverRetrievedDatabaseEntitiesById);
                // A result with no matching stored row is ignored without any change.
                if (databaseEntity == null) continue;

                if (actionResult.Result is ErrorResult<TEntity> errorResult)
                {
                    // A Skipped error leaves the entity untouched: it is neither marked failed nor
                    // counted as synced.
                    if (errorResult.ErrorMessage.Code == ErrorCode.Skipped)
                    {
                        continue;
                    }
                    databaseEntity.PushFailed(errorResult.ErrorMessage.DefaultMessage);
                }
                else if (actionResult is CreateActionResult<TEntity>
                     && actionResult.Result is SuccessPayloadResult<TEntity> successPayloadResult)
                {
                    // The server payload is handed to the entity together with the cache, so ids
                    // inside the payload can be mapped to local entities.
                    databaseEntity.SaveSyncResult(successPayloadResult.Payload!, cache);
                }
                else if (actionResult is UpdateActionResult<TEntity>
                         && actionResult.Result is SuccessPayloadResult<TEntity> { Payload: { } stored }
                         && databaseEntity is EntityTimeEntry)
                {
                    // The server answers a time entry update with the entry as it stored it. Merged
                    // in, an edit made after the push was prepared stays pending instead of counting
                    // as sent.
                    databaseEntity.SaveSyncResult(stored, cache);
                }
                else if (actionResult is UpdateActionResult<TEntity>
                         && databaseEntity is ISyncUpdatable updatable)
                {
                    // This branch catches any other non-error update, such as a success without a
                    // payload or a payload for a type other than time entries. It marks the entity
                    // as synced. An entity that is not ISyncUpdatable gets no change.
                    updatable.UpdateSucceeded();
                }
                else if (actionResult is DeleteActionResult<TEntity>)
                {
                    // Errors were handled above, so any other delete result removes the row; the
                    // removal is written by the SaveChanges below.
                    db.Set<TDatabaseEntity>().Remove(databaseEntity);
                }
            }
            
            // Writes this type's changes before the next type is processed.
            db.SaveChanges();
        }

        /// <summary>
        /// Invitations are matched only by server id, and only update results are acted on. An
        /// error marks the invitation failed unless it is Skipped, and a success deletes the local
        /// invitation row.
        /// </summary>
        private void processSharedTimeEntryInvitations(WeldezaDatabase db, ImmutableList<IEntityActionResult<INetworkingSharedTimeEntryInvitation>> timeEntryInvitations)
        {
            var (_, serverIds) = EntityActionResultIds.From(timeEntryInvitations);

            // Every stored invitation is loaded, keyed by its server id.
            var serverRetrievedDatabaseEntitiesByServerId = db.SharedTimeEntryInvitations
                .ToDictionary(i => i.ServerId!.Value);

            foreach (var action in timeEntryInvitations)
            {
                if (!serverRetrievedDatabaseEntitiesByServerId.TryGetValue(action.Id, out var invitation))
                {
                    continue;
                }

                // Create and delete results for invitations are ignored.
                if (action is not UpdateActionResult<INetworkingSharedTimeEntryInvitation> invitationAction)
                {
                    continue;
                }

                if (invitationAction.Result is ErrorResult<INetworkingSharedTimeEntryInvitation> error)
                {
                    if (error.ErrorMessage.Code == ErrorCode.Skipped)
                    {
                        continue;
                    }
                    invitation.PushFailed(error.ErrorMessage.DefaultMessage);
                }
                else if (invitationAction.Result is SuccessResult<INetworkingSharedTimeEntryInvitation>)
                {
                    // A successful update removes the local invitation instead of marking it as
                    // synced.
                    db.SharedTimeEntryInvitations.Remove(invitation);
                }
            }

            db.SaveChanges();
        }
        
        /// <summary>
        /// Each pin result is applied to the stored project with the same server id; only update
        /// results are considered.
        /// </summary>
        private void processProjectPins(WeldezaDatabase db, ImmutableList<IEntityActionResult<INetworkingProjectPin>> pins)
        {
            var (_, serverIds) = EntityActionResultIds.From(pins);

            var serverRetrievedDatabaseEntitiesByServerId = db.Projects
                .WhereServerIdIn(serverIds)
                .ToDictionary(i => i.ServerId!.Value);

            foreach (var action in pins)
            {
                if (!serverRetrievedDatabaseEntitiesByServerId.TryGetValue(action.Id, out var project))
                {
                    continue;
                }

                if (action is not UpdateActionResult<INetworkingProjectPin> pinAction)
                {
                    continue;
                }

                if (pinAction.Result is ErrorResult<INetworkingProjectPin> error)
                {
                    // Any error result marks the project failed with the error's default message.
                    project.PushFailed(error.ErrorMessage.DefaultMessage);
                }
                else if (pinAction.Result is SuccessResult<INetworkingProjectPin>)
                {
                    project.UpdateSucceeded();
                }
            }

            db.SaveChanges();
        }

        /// <summary>
        /// Returns null when the id is absent from the relevant map. A result type other than
        /// create, update or delete throws, which ends the query before CommitMultiSaveTransaction
        /// is reached.
        /// </summary>
        private static TDatabaseEntity? getDatabaseEntity<TEntity, TDatabaseEntity>(
            IEntityActionResult<TEntity> actionResult,
            Dictionary<long, TDatabaseEntity> dbEntitiesByLocalId,
            Dictionary<long, TDatabaseEntity> dbEntitiesByServerId)
            where TDatabaseEntity : class, ISyncPushable, IServerEntity, ISyncable<TEntity>
        {
            if (actionResult is CreateActionResult<TEntity>)
                return dbEntitiesByLocalId.TryGetValue(actionResult.Id, out var dbEntityFound) ? dbEntityFound : null;

            if (actionResult is UpdateActionResult<TEntity> || actionResult is DeleteActionResult<TEntity>)
                return dbEntitiesByServerId.TryGetValue(actionResult.Id, out var dbEntityFound) ? dbEntityFound : null;

            throw new InvalidOperationException("Invalid action type.");
        }
        
        /// <summary>
        /// Errors and results without a payload always pass. For example, Duration -1 is dropped
        /// and Duration 0 is kept, while a null duration whose Start is an hour after the current
        /// time is dropped.
        /// </summary>
        private bool hasNonNegativeDuration(IEntityActionResult<INetworkingTimeEntry> action)
        {
            if (action.Result is SuccessPayloadResult<INetworkingTimeEntry> { Payload.Duration: { } } result)
            {
                return result.Payload.Duration >= 0;
            }

            if (action.Result is SuccessPayloadResult<INetworkingTimeEntry> { Payload.Duration: null } result2)
            {
                return result2.Payload.Start <= getCurrentTime();
            }

            return true;
        }

        /// <summary>
        /// Only created results with a payload are checked; updates, errors and other results
        /// always pass. For example, a created payload id 42 is rejected when 42 is already among
        /// the stored server ids.
        /// </summary>
        private bool isNotDuplicate(IEntityActionResult<INetworkingTimeEntry> action, ImmutableHashSet<long> serverIds)
        {
            // The set was read before this step and is not extended here, so two creates in the
            // same response with the same new id both pass.
            if (action is CreateActionResult<INetworkingTimeEntry> && action.Result is SuccessPayloadResult<INetworkingTimeEntry> result)
            {
                return !serverIds.Contains(result.Payload!.Id);
            }

            return true;
        }

        /// <summary>
        /// Results of any other kind add to neither list, and both lists keep duplicates in input
        /// order.
        /// </summary>
        private record EntityActionResultIds(List<long> LocalIds, List<long> ServerIds)
        {
            public static EntityActionResultIds From<TEntity>(IEnumerable<IEntityActionResult<TEntity>> actions)
            {
                var localIds = new List<long>();
                var serverIds = new List<long>();

                foreach (var action in actions)
                {
                    if (action is CreateActionResult<TEntity>)
                        localIds.Add(action.Id);

                    if (action is UpdateActionResult<TEntity> || action is DeleteActionResult<TEntity>)
                        serverIds.Add(action.Id);
                }

                return new EntityActionResultIds(localIds, serverIds);
            }
        };
    }
}
