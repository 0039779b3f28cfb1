/*
 * Looks up one entity of model type T by id. ExecuteQuery translates T into its database entity
 * type and hands both types to getEntity.
 */
using System;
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
    using DatabaseWorkspace = Entities.Workspace;
    using DatabaseUser = Entities.User;
    using DatabaseTimeEntry = Entities.TimeEntry;
    using DatabaseGoal = Entities.Goal;

    internal sealed partial class GetEntityByIdQuery<T> : DbQuery<T>
        where T : class, IServerEntity
    {
        /// <summary>
        /// The id to look up, and whether it is a local id or a server id.
        /// </summary>
        private readonly long id;
        private readonly EntityIdType idType;
        
        public GetEntityByIdQuery(DbQueryContext context, long id, EntityIdType idType)
            : base(context)
        {
            this.id = id;
            this.idType = idType;
        }

        /// <summary>
        /// Cases are tried in order and compare T by exact type, so a subtype of a listed model
        /// falls through to the throw. For T = Project the call is getEntity&lt;DatabaseProject,
        /// Project&gt;(). The exception reaches callers through the task as DatabaseQueryException.
        /// </summary>
        protected override T ExecuteQuery()
            => typeof(T) switch
            {
                Type _ when typeof(T) == typeof(Workspace) =>
                    getEntity<DatabaseWorkspace, T>(),

                Type _ when typeof(T) == typeof(Tag) =>
                    getEntity<DatabaseTag, T>(),

                Type _ when typeof(T) == typeof(Client) =>
                    getEntity<DatabaseClient, T>(),

                Type _ when typeof(T) == typeof(Project) =>
                    getEntity<DatabaseProject, T>(),

                Type _ when typeof(T) == typeof(Task) =>
                    getEntity<DatabaseTask, T>(),

                Type _ when typeof(T) == typeof(User) =>
                    getEntity<DatabaseUser, T>(),

                Type _ when typeof(T) == typeof(TimeEntry) =>
                    getEntity<DatabaseTimeEntry, T>(),

                Type _ when typeof(T) == typeof(Goal) =>
                    getEntity<DatabaseGoal, T>(),
                
                _ => throw new InvalidOperationException("Invalid entity type.")
            };
    }
}
