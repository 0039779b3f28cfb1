/*
 * Clears every timeline event by passing the whole unfiltered TimelineEvents set to
 * MarkForDeletion and committing with SaveChanges; it returns Unit because there is no result.
 */
using System.Reactive;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Timeline
{
    internal sealed class DeleteAllTimelineDataQuery : DbQuery<Unit>
    {
        public DeleteAllTimelineDataQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override Unit ExecuteQuery()
        {
            using var db = CreateDbContext();

            db.TimelineEvents.MarkForDeletion(db);

            db.SaveChanges();

            return Unit.Default;
        }
    }
}
