/*
 * Reads timeline events, either all of them or only those whose start time lies within an
 * inclusive range. The returned events have their start and end converted to local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using TimelineEventEntity = Weldeza.Storage.EntityFramework.Entities.TimelineEvent;

namespace Weldeza.Storage.EntityFramework.Queries.TimelineEvents
{
    internal sealed class GetTimelineEventsQuery : DbQuery<IEnumerable<TimelineEvent>>
    {
        /// <summary>
        /// The constructors always set both bounds together, so they are either both null or both
        /// set.
        /// </summary>
        private readonly DateTimeOffset? from;
        private readonly DateTimeOffset? to;

        public GetTimelineEventsQuery(DbQueryContext context, DateTimeOffset from, DateTimeOffset to)
            : base(context)
        {
            this.from = from;
            this.to = to;
        }

        public GetTimelineEventsQuery(DbQueryContext context)
            : base(context)
        {
            from = null;
            to = null;
        }

        protected override IEnumerable<TimelineEvent> ExecuteQuery()
        {
            using var db = CreateDbContext();

            // The range filter is applied only when from is set. Because the entities are
            // untracked, the local time changes below affect only the returned values and are
            // never saved.
            var timelineEvents = db
                .TimelineEvents
                .AsNoTracking()
                .ConditionalWhere(e => e.StartTime >= from && e.StartTime <= to, from != null)
                .ToList();

            timelineEvents.ForEach(e => e.StartTime = e.StartTime.ToLocalTime());
            timelineEvents.ForEach(e => e.EndTime = e.EndTime.ToLocalTime());

            return timelineEvents.ProjectToImmutableList<TimelineEventEntity, TimelineEvent>();
        }
    }
}
