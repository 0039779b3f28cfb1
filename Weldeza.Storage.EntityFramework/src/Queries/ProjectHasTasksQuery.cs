/*
 * Reports whether the project has at least one task that is both active and not deleted; an
 * unknown project id, or one whose tasks are all inactive or deleted, gives false.
 */
using System.Linq;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class ProjectHasTasksQuery : DbQuery<bool>
    {
        private readonly long projectId;

        public ProjectHasTasksQuery(DbQueryContext context, long projectId)
            : base(context)
        {
            this.projectId = projectId;
        }

        protected override bool ExecuteQuery()
        {
            using (var db = CreateDbContext())
                return db.Tasks.Any(t => t.ProjectId == projectId && !t.IsDeleted && t.IsActive);
        }
    }
}
