/*
 * Applies an update DTO to the single local user, marks the user for sync, saves, reloads and
 * returns the stored values as the shared model.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class UpdateUserQuery : DbQuery<User>
    {
        private readonly UpdateUserDto user;

        public UpdateUserQuery(DbQueryContext context, UpdateUserDto user) : base(context)
        {
            this.user = user;
        }

        protected override User ExecuteQuery()
        {
            using var db = CreateDbContext();
            var dbUser = db.Users.Single();

            update(dbUser, db);
            db.SaveChanges();

            // Reloading reads the row back after saving, so the returned model reflects the stored
            // row rather than only the in-memory edits.
            db.Entry(dbUser).Reload();

            return dbUser.ProjectTo<User>();
        }

        private void update(Entities.User dbUser, WeldezaDatabase db)
        {
            dbUser.Backup();
            dbUser.UpdateFrom(user);
            // The DTO carries a server workspace ID. Null clears the default; any other value is
            // translated to the local ID.
            dbUser.DefaultWorkspaceId = user.DefaultWorkspaceServerId == null ? null : db.Workspaces.GetLocalIdFromServerId(user.DefaultWorkspaceServerId.Value);
            dbUser.SyncStatus = SyncStatus.SyncNeeded;
        }
    }
}
