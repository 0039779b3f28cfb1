/*
 * Translates server IDs into local row IDs during sync and loads tracked entities by either kind
 * of ID, all through one database context. Per-type dictionaries remember server-to-local pairs
 * found by queries or registered through AddServerIdToLocalIdMappings. Entries are never removed,
 * so the cache assumes those pairs stay valid while it lives. Entity loading reuses rows already
 * tracked by the context and queries only the rest, so callers get the tracked instances.
 * Workspace users are read once, on first request, and reused afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Storage.Exceptions;
using Weldeza.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Task = Weldeza.Storage.EntityFramework.Entities.Task;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    using Weldeza.Storage.EntityFramework.Entities;
    using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;
    internal class SyncTransientEntitiesCache
    {
        private WeldezaDatabase db { get; set; }

        /// <summary>
        /// Each dictionary maps server ID to local Id for one entity type.
        /// </summary>
        private readonly Dictionary<long, long> organizations;
        private readonly Dictionary<long, long> workspaces;
        private readonly Dictionary<long, long> clients;
        private readonly Dictionary<long, long> projects;
        private readonly Dictionary<long, long> tasks;
        private readonly Dictionary<long, long> tags;
        private readonly Dictionary<long, long> favorites;

        /// <summary>
        /// Stays null until the first GetWorkspaceUsers call with a non-empty input, then holds a
        /// one-time snapshot; users added to the database later are not seen.
        /// </summary>
        private Dictionary<WorkspaceUserKey, UserAccount> workspaceUsersServerIdsCache;

        public SyncTransientEntitiesCache(WeldezaDatabase db)
        {
            this.db = db;

            organizations = new Dictionary<long, long>();
            workspaces = new Dictionary<long, long>();
            clients = new Dictionary<long, long>();
            projects = new Dictionary<long, long>();
            tasks = new Dictionary<long, long>();
            tags = new Dictionary<long, long>();
            favorites = new Dictionary<long, long>();

            workspaceUsersServerIdsCache = null;
        }

        /// <summary>
        /// True when the LastAccountSync entry is missing or its value is null, empty or
        /// whitespace.
        /// </summary>
        public bool IsInitialSync
            => string.IsNullOrWhiteSpace(db.AppData.WithKey(AppDataKey.LastAccountSync)?.Value);

        public long GetOrganizationLocalId(long serverId)
            => getEntityLocalId(serverId, organizations, db.Organizations, "Organization");

        public long GetWorkspaceLocalId(long serverId)
            => getEntityLocalId(serverId, workspaces, db.Workspaces, "Workspace");

        /// <summary>
        /// Same lookup as GetWorkspaceLocalId, but an unknown server ID yields null instead of an
        /// exception.
        /// </summary>
        public long? TryGetWorkspaceLocalId(long serverId)
            => tryGetEntityLocalId(serverId, workspaces, db.Workspaces);

        public long GetClientLocalId(long serverId)
            => getEntityLocalId(serverId, clients, db.Clients, "Client");

        public long GetProjectLocalId(long serverId)
            => getEntityLocalId(serverId, projects, db.Projects, "Project");

        public long GetTaskLocalId(long serverId)
            => getEntityLocalId(serverId, tasks, db.Tasks, "Task");

        public long[] GetTagsLocalIds(IEnumerable<long> serverIds)
            => getEntitiesLocalIds(serverIds, tags, db.Tags);

        /// <summary>
        /// Turns a failed lookup into LocalEntityMissingDuringSyncException, naming the entity type
        /// and server ID.
        /// </summary>
        private long getEntityLocalId<T>(long serverId, Dictionary<long, long> cache, DbSet<T> table, string entityName)
            where T : class, IServerEntity
        {
            var result = tryGetEntityLocalId(serverId, cache, table);
            if (result == null)
                throw new LocalEntityMissingDuringSyncException($"{entityName} with server ID={serverId} was not found in the database.");

            return result.Value;
        }

        private long? tryGetEntityLocalId<T>(long serverId, Dictionary<long, long> cache, DbSet<T> table)
            where T : class, IServerEntity
        {
            // A cache hit skips the database; misses are not remembered, so a server ID that is
            // still unknown is queried again on every call.
            if (cache.TryGetValue(serverId, out var localId)) return localId;

            var queryResult = table.Where(t => t.ServerId == serverId).Select(t => t.Id).ToArray();
            if (queryResult.None()) return null;

            // If several rows share the server ID, the first one returned by the query is the one
            // cached.
            cache[serverId] = queryResult[0];

            return queryResult[0];
        }

        public List<Tag> GetTagsFromLocalTagsIds(IEnumerable<long> tagsIds)
            => getEntitiesFromLocalIds(tagsIds, db.Tags);

        public List<Tag> GetTagsFromServerIds(IEnumerable<long> tagsServerIds)
            => getEntitiesFromServerIds(tagsServerIds, tags, db.Tags);

        public List<Project> GetProjectsFromLocalProjectIds(IEnumerable<long> projectIds)
            => getEntitiesFromLocalIds(projectIds, db.Projects);

        public List<Project> GetProjectsFromServerIds(IEnumerable<long> projectsServerIds)
            => getEntitiesFromServerIds(projectsServerIds, projects, db.Projects);

        public List<Task> GetTasksFromLocalTaskIds(IEnumerable<long> taskIds)
            => getEntitiesFromLocalIds(taskIds, db.Tasks);

        public List<Task> GetTasksFromServerIds(IEnumerable<long> tasksServerIds)
            => getEntitiesFromServerIds(tasksServerIds, tasks, db.Tasks);

        /// <summary>
        /// Duplicate server IDs collapse into one entry, unknown IDs are dropped silently, and the
        /// result is not aligned with the input by position. Example: input 5, 7, 9, where 5 is
        /// cached as 10, 7 exists in the database as 11 and 9 is absent, gives the two values 10
        /// and 11.
        /// </summary>
        private long[] getEntitiesLocalIds<T>(IEnumerable<long> serverIds, Dictionary<long, long> cache, DbSet<T> table)
            where T : class, IServerEntity
        {
            var serverIdsWithoutLocalIds = new List<long>();
            var localIds = new Dictionary<long, long>();

            foreach (var id in serverIds)
            {
                if (cache.TryGetValue(id, out var cachedLocalId))
                    localIds[id] = cachedLocalId;
                else
                    serverIdsWithoutLocalIds.Add(id);
            }

            if (serverIdsWithoutLocalIds.None())
                return localIds.Values.ToArray();

            // Only cache misses are queried here, and these results are not added to the cache.
            var databaseMappings = table
                .WhereServerIdIn(serverIdsWithoutLocalIds)
                .Select(entity => new { Id = entity.Id, ServerId = entity.ServerId.Value })
                .ToDictionary(item => item.ServerId, item => item.Id);

            databaseMappings.ForEach(mapping => localIds[mapping.Key] = mapping.Value);
            return localIds.Values.ToArray();
        }

        private List<T> getEntitiesFromServerIds<T>(IEnumerable<long> serverIds, Dictionary<long, long> cache, DbSet<T> table)
            where T : class, IServerEntity
        {
            var localIds = getEntitiesLocalIds(serverIds, cache, table);
            return getEntitiesFromLocalIds(localIds, table);
        }

        /// <summary>
        /// Returns the context's tracked instances, so callers' changes to them are tracked by db.
        /// Local IDs with no row are omitted.
        /// </summary>
        private List<T> getEntitiesFromLocalIds<T>(IEnumerable<long> localIds, DbSet<T> table)
            where T : class
        {
            if (localIds.None()) return new List<T>();

            // Entities that are not IEntity contribute a null Id, which no requested ID matches.
            var loadedIds = table.Local.Select(entity => (entity as IEntity)?.Id).ToHashSet();
            var idsNotYetLoaded = localIds.Where(id => loadedIds.Contains(id) == false).ToHashSet();

            if (idsNotYetLoaded.Any())
                table.Where(entity => idsNotYetLoaded.Contains((entity as IEntity).Id)).Load();

            var requestedIds = localIds.ToHashSet();

            // Filtering the Local view covers both the rows just loaded and those tracked before
            // this call.
            return table.Local.Where(entity => requestedIds.Contains((entity as IEntity).Id)).ToList();
        }

        /// <summary>
        /// The map's keys are server IDs and its values are entities whose Id is the local ID; an
        /// existing pair for the same server ID is overwritten. The type check comes before the
        /// null checks, so an unsupported type throws InvalidOperationException even when map is
        /// null.
        /// </summary>
        public void AddServerIdToLocalIdMappings<TEntity>(Dictionary<long, TEntity> map)
            where TEntity : IEntity
        {
            var entityMap =
                typeof(TEntity) switch
                {
                    var t when t == typeof(Organization) => organizations,
                    var t when t == typeof(Workspace) => workspaces,
                    var t when t == typeof(Client) => clients,
                    var t when t == typeof(Project) => projects,
                    var t when t == typeof(Task) => tasks,
                    var t when t == typeof(Tag) => tags,
                    var t when t == typeof(Favorite) => favorites,
                    var t when t == typeof(TimeEntry) => null,
                    var t when t == typeof(SharedTimeEntryInvitation) => null,
                    var t when t == typeof(Goal) => null,
                    _ => throw new System.InvalidOperationException("Invalid entity type.")
                };

            // TimeEntry, SharedTimeEntryInvitation and Goal are accepted but have no cache, so
            // they are ignored.
            if (entityMap == null) return;
            if (map == null) return;
            map.ForEach(kvp => entityMap[kvp.Key] = kvp.Value.Id);
        }

        /// <summary>
        /// Any is true when at least one requested user is missing for this workspace, and Users
        /// holds the ones found. Example: workspace 3 with IDs 1 and 2, where only (3, 1) is known,
        /// gives (true, [user 1]).
        /// </summary>
        public (bool Any, List<UserAccount> Users) GetWorkspaceUsers(long workspaceId, IEnumerable<long> usersServerIds)
        {
            // Empty input returns before the user map would be loaded.
            if (usersServerIds.None()) return (false, new List<UserAccount>());

            if (workspaceUsersServerIdsCache == null)
                workspaceUsersServerIdsCache = db.UserAccounts.GetWorkspaceUsersMap();

            var any = false;
            var result = new List<UserAccount>();

            foreach (var userId in usersServerIds)
            {
                var key = new WorkspaceUserKey(workspaceId, userId);
                if (workspaceUsersServerIdsCache.TryGetValue(key, out var user))
                {
                    result.Add(user);
                }
                else any = true;
            }

            return (any, result);
        }
    }
}
