/*
 * Stores one new timeline event: the DTO is mapped to the storage entity, added and saved, and the
 * saved entity is mapped back to the shared model for the caller.
 */
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.TimelineEvents
{
    internal sealed class CreateTimelineEventQuery : DbQuery<TimelineEvent>
    {
        private readonly CreateTimelineEventDto timelineEventDto;

        public CreateTimelineEventQuery(DbQueryContext context, CreateTimelineEventDto timelineEvent)
            : base(context)
        {
            timelineEventDto = timelineEvent;
        }

        protected override TimelineEvent ExecuteQuery()
        {
            using var db = CreateDbContext();

            var timelineEvent = timelineEventDto.ProjectTo<Storage.EntityFramework.Entities.TimelineEvent>();
            db.TimelineEvents.Add(timelineEvent);

            db.SaveChanges();

            // Projected after SaveChanges, so any store-generated values, such as a key, are
            // included in the result.
            return timelineEvent.ProjectTo<TimelineEvent>();
        }
    }
}
