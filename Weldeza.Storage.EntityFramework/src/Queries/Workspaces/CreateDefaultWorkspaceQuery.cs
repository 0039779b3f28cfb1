/*
 * Creates a new workspace named after the single local user, stamped with the current time and
 * marked for sync, and makes it that user's default. Saving the user also inserts the new
 * workspace through the navigation property.
 */
using System.Linq;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Workspaces
{
    internal sealed class CreateDefaultWorkspaceQuery : DbQuery<Unit>
    {
        private readonly CurrentTimeProvider currentTimeProvider;

        public CreateDefaultWorkspaceQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider) : base(context)
        {
            this.currentTimeProvider = currentTimeProvider;
        }

        protected override Unit ExecuteQuery()
        {
            using var db = CreateDbContext();
            var user = db.Users.Single();

            var workspaceModel = new Workspace
            {
                Name = defaultWorkspaceName(user),
                At = currentTimeProvider(),
                SyncStatus = SyncStatus.SyncNeeded
            };

            // Assigning the navigation property is enough, because SaveChanges inserts the new
            // workspace and sets the user's foreign key to it.
            user.DefaultWorkspace = workspaceModel;

            db.SaveChanges();
            return Unit.Default;
        }

        private string defaultWorkspaceName(User user)
            => string.Format(Resources.WorkspacePossesive, user.FullName);
    }
}
