/*
 * Inserts a new tag into a workspace and returns it as the shared Tag model, or null if a tag with
 * the same name already exists in that workspace. The new row is stamped with the current time and
 * marked as needing sync. After saving, its Workspace navigation is loaded so the mapped result
 * can include it.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Storage;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Tags
{
    internal sealed class CreateTagQuery : DbQuery<Tag>
    {
        private readonly CurrentTimeProvider currentTimeProvider;
        private readonly string name;
        private readonly long workspaceLocalId;

        public CreateTagQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, string name, long workspaceLocalId)
            : base(context)
        {
            this.currentTimeProvider = currentTimeProvider;
            this.name = name;
            this.workspaceLocalId = workspaceLocalId;
        }

        protected override Tag ExecuteQuery()
        {
            using var db = CreateDbContext();
            // The check matches the exact name and workspace ID and ignores IsDeleted, so a
            // deleted tag with the same name also blocks creation.
            if (tagAlreadyExists(db))
                return null;

            var currentTime = currentTimeProvider();
            var entity = new Entities.Tag
            {
                Name = name,
                WorkspaceId = workspaceLocalId,
                At = currentTime,
                SyncStatus = SyncStatus.SyncNeeded
            };

            db.Tags.Add(entity);

            db.SaveChanges();
            // This runs after SaveChanges, once the row exists, so the projection below sees a
            // filled Workspace navigation.
            db.Entry(entity).Reference(c => c.Workspace).Load();

            return entity.ProjectTo<Tag>();
        }

        private bool tagAlreadyExists(WeldezaDatabase db)
            => db.Tags.Any(tag => tag.Name == name && tag.WorkspaceId == workspaceLocalId);
    }
}
