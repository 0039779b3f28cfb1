/*
 * Fetches entities of model type T whose local or server id is in a given array. The switch covers
 * eight model types and maps each to its database entity. A generic reader filters by membership
 * in the id array. It includes the Workspace navigation only for workspace-related entities. The
 * matching rows are read untracked and projected to T.
 */
using System;
using Weldeza.Shared;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using DatabaseClient = Entities.Client;
    using DatabaseProject = Entities.Project;
    using DatabaseTag = Entities.Tag;
    using DatabaseTask = Entities.Task;
    using DatabaseWorkspace = Entities.Workspace;
    using DatabaseUser = Entities.User;
    using DatabaseTimeEntry = Entities.TimeEntry;
    using DatabaseGoal = Entities.Goal;

    /// <summary>
    /// Fetches every entity whose id is in ids; missing ids are simply absent, so the result can be
    /// shorter than ids or empty.
    /// </summary>
    internal sealed class GetMultipleEntitiesByIdsQuery<T> : DbQuery<ImmutableList<T>>
    {
        /// <summary>
        /// Compared by membership, so duplicates yield one row each; for example ids {5, 7, 7}
        /// where only 7 exists returns a single entity, and an empty array returns an empty list.
        /// </summary>
        private readonly long[] ids;
        private readonly EntityIdType idType;

        public GetMultipleEntitiesByIdsQuery(DbQueryContext context, long[] ids, EntityIdType idType)
            : base(context)
        {
            this.ids = ids;
            this.idType = idType;
        }

        /// <summary>
        /// Types not listed here throw InvalidOperationException when the query runs.
        /// </summary>
        protected override ImmutableList<T> ExecuteQuery()
            => typeof(T) switch
            {
                Type _ when typeof(T) == typeof(Workspace) =>
                    getEntities<DatabaseWorkspace, T>(),

                Type _ when typeof(T) == typeof(Tag) =>
                    getEntities<DatabaseTag, T>(),

                Type _ when typeof(T) == typeof(Client) =>
                    getEntities<DatabaseClient, T>(),

                Type _ when typeof(T) == typeof(Project) =>
                    getEntities<DatabaseProject, T>(),

                Type _ when typeof(T) == typeof(Task) =>
                    getEntities<DatabaseTask, T>(),

                Type _ when typeof(T) == typeof(User) =>
                    getEntities<DatabaseUser, T>(),

                Type _ when typeof(T) == typeof(TimeEntry) =>
                    getEntities<DatabaseTimeEntry, T>(),

                Type _ when typeof(T) == typeof(Goal) =>
                    getEntities<DatabaseGoal, T>(),

                _ => throw new InvalidOperationException("Invalid entity type.")
            };

        /// <summary>
        /// Type parameters are ordered database entity first, model second, the reverse of
        /// GetEntitiesForWorkspaceQuery's reader.
        /// </summary>
        private ImmutableList<TModel> getEntities<TDbEntity, TModel>()
            where TDbEntity : class, Entities.IServerEntity
        {
            // The context is disposed when the method returns, so the result must be fully
            // materialised by ToImmutableList before that; returning a deferred query would run
            // against a disposed context.
            using var dbContext = CreateDbContext();
            // Only workspace-related types have a Workspace navigation to include; others would
            // fail on the include.
            var isWorkspaceRelatedEntity = typeof(TDbEntity).ImplementsOrDerivesFrom(typeof(IWorkspaceRelatedEntity));

            // The include is by navigation name, and nameof gives the string "Workspace"; it works
            // for other workspace-related types only because their navigation has that same name.
            return dbContext.Set<TDbEntity>()
                .ConditionalWhere(entity => ids.Contains(entity.Id), idType == EntityIdType.Local)
                .ConditionalWhere(entity => entity.ServerId != null && ids.Contains(entity.ServerId.Value), idType == EntityIdType.Server)
                .ConditionalInclude(nameof(DatabaseTimeEntry.Workspace), isWorkspaceRelatedEntity)
                .AsNoTracking()
                .ProjectTo<TDbEntity, TModel>()
                .ToImmutableList();
        }
    }
}
