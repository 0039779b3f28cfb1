/*
 * Points the single local user's default workspace at the given workspace and marks the user as
 * needing sync.
 */
using System;
using System.Linq;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class SetDefaultWorkspaceQuery : DbQuery<Unit>
    {
        private readonly long workspaceId;
        /// <summary>
        /// Tells whether workspaceId is a server ID that must be translated to a local ID, or is
        /// already a local ID.
        /// </summary>
        private readonly EntityIdType idType;

        public SetDefaultWorkspaceQuery(DbQueryContext context, long workspaceId, EntityIdType idType) : base(context)
        {
            this.workspaceId = workspaceId;
            this.idType = idType;
        }

        protected override Unit ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Single throws when there is no user row or when there is more than one.
            var user = db.Users.Single();
            user.Backup();

            // Server IDs are resolved through the Workspaces table, while local IDs are stored as
            // given.
            user.DefaultWorkspaceId = idType == EntityIdType.Server
                ? db.Workspaces.GetLocalIdFromServerId(workspaceId)
                : workspaceId;
            user.SyncStatus = SyncStatus.SyncNeeded;

            db.SaveChanges();

            return Unit.Default;
        }
    }
}
