/*
 * Lists every entity of model type T that belongs to one workspace, for the five workspace-related
 * types handled by the switch. ExecuteQuery maps T to its database entity and hands off to a
 * generic reader. That reader filters on the workspace, optionally drops inaccessible workspaces,
 * then projects rows to T. Unsupported types fail only when the query executes, not when it is
 * built.
 */
using System;
using System.Collections.Immutable;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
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
    using DatabaseTimeEntry = Entities.TimeEntry;

    /// <summary>
    /// Lists one workspace's entities for model T, matching the workspace by local id or server id.
    /// </summary>
    internal sealed class GetEntitiesForWorkspaceQuery<T> : DbQuery<ImmutableList<T>>
        where T : Shared.Models.IWorkspaceRelatedEntity
    {
        /// <summary>
        /// Read as a local id or a server id depending on idType; with Server, a value of 42
        /// matches rows whose workspace has ServerId 42.
        /// </summary>
        private readonly long workspaceId;
        /// <summary>
        /// When true, entities of workspaces flagged inaccessible are left out.
        /// </summary>
        private readonly bool onlyAccessible;
        private readonly EntityIdType idType;

        public GetEntitiesForWorkspaceQuery(DbQueryContext context, long workspaceId, EntityIdType idType, bool onlyAccessible)
            : base(context)
        {
            this.workspaceId = workspaceId;
            this.idType = idType;
            this.onlyAccessible = onlyAccessible;
        }

        /// <summary>
        /// Workspace, User and any other type outside these five cases throw
        /// InvalidOperationException here, at execution time rather than at construction.
        /// </summary>
        protected override ImmutableList<T> ExecuteQuery()
            => typeof(T) switch
            {
                Type _ when typeof(T) == typeof(Tag) =>
                    getEntitiesForWorkspace<T, DatabaseTag>(),

                Type _ when typeof(T) == typeof(Client) =>
                    getEntitiesForWorkspace<T, DatabaseClient>(),

                Type _ when typeof(T) == typeof(Project) =>
                    getEntitiesForWorkspace<T, DatabaseProject>(),

                Type _ when typeof(T) == typeof(Task) =>
                    getEntitiesForWorkspace<T, DatabaseTask>(),

                Type _ when typeof(T) == typeof(TimeEntry) =>
                    getEntitiesForWorkspace<T, DatabaseTimeEntry>(),

                _ => throw new InvalidOperationException("Invalid entity type.")
            };

        /// <summary>
        /// Type parameters are ordered model first, database entity second, the reverse of the
        /// by-ids query. The server-id filter compares against a nullable cast, so a workspace with
        /// no ServerId never matches.
        /// </summary>
        private ImmutableList<TModel> getEntitiesForWorkspace<TModel, TDbEntity>()
            where TDbEntity : class, IWorkspaceRelatedEntity
        {
            // Reads are untracked and projected straight to the model, so callers get detached
            // snapshots.
            using (var db = CreateDbContext())
                return db.Set<TDbEntity>()
                        .ConditionalWhere(e => !e.Workspace.IsInaccessible, onlyAccessible)
                        .ConditionalWhere(e => e.WorkspaceId == workspaceId, idType == EntityIdType.Local)
                        .ConditionalWhere(e => e.Workspace.ServerId == (long?)workspaceId, idType == EntityIdType.Server)
                        .Include(e => e.Workspace)
                        .AsNoTracking()
                        .ProjectTo<TDbEntity, TModel>()
                        .ToImmutableList();
        }
    }
}
