/*
 * Prunes old timeline events by choosing one start-time cutoff from a stored app data date and two
 * fixed ages. Every event that started before that cutoff is deleted in a single save.
 */
using System;
using System.Linq;
using System.Reactive;
using Weldeza.Storage.EntityFramework;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Queries.TimelineEvents
{
    internal sealed class DeleteOldTimelineEventsQuery : DbQuery<Unit>
    {
        /// <summary>
        /// Read once per run, so both cutoffs are measured from the same instant.
        /// </summary>
        private readonly CurrentTimeProvider getCurrentTime;

        private readonly TimeSpan uploadedEventsDeletionAge = TimeSpan.FromDays(10);
        private readonly TimeSpan nonUploadedEventsDeletionAge = TimeSpan.FromDays(90);

        public DeleteOldTimelineEventsQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider)
            : base(context)
        {
            this.getCurrentTime = currentTimeProvider;
        }

        protected override Unit ExecuteQuery()
        {
            using var db = CreateDbContext();

            // The ?. makes this null when no TimelineEventsSince entry exists, which sends the
            // choice below to the 90 day cutoff.
            var lastDeletionDate = db.AppData.WithKey(AppDataKey.TimelineEventsSince)?.ProjectTo<AppData>().AsNullableDateTimeOffset();

            // Events starting before the last deletion date are cleared, with the cutoff
            // kept between 90 days ago and 10 days ago; without a usable last deletion
            // date the 90 days cutoff is used.
            var currentTime = getCurrentTime();
            var uploadedDeletionCutoffTime = currentTime.Subtract(uploadedEventsDeletionAge);
            var nonUploadedDeletionCutoffTime = currentTime.Subtract(nonUploadedEventsDeletionAge);

            DateTimeOffset deletionCutoffTime;
            // Worked cases, with now as the reference: a last date of now minus 30 days is used as
            // it is; now minus 2 days is clamped to now minus 10 days; now minus 120 days, or
            // null, gives now minus 90 days.
            if (lastDeletionDate != null && lastDeletionDate.Value >= nonUploadedDeletionCutoffTime)
                deletionCutoffTime = lastDeletionDate.Value > uploadedDeletionCutoffTime ? uploadedDeletionCutoffTime : lastDeletionDate.Value;
            else
                deletionCutoffTime = nonUploadedDeletionCutoffTime;

            // The comparison is strict, so an event that starts exactly at the cutoff is kept.
            db.TimelineEvents
              .Where(timelineEvent => timelineEvent.StartTime < deletionCutoffTime)
              .MarkForDeletion(db);

            db.SaveChanges();

            return Unit.Default;
        }
    }
}
