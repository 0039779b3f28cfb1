/*
 * Stores one analytics event as a row in the unsent-message table, so the batch read can return it
 * for sending later.
 */
using System.Reactive;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Storage.EntityFramework.Entities;

namespace Weldeza.Storage.EntityFramework.Queries.Analytics
{
    internal sealed class StoreUnsentPostHogMessageQuery : DbQuery<Unit>
    {
        private readonly PostHogEvent postHogEvent;

        public StoreUnsentPostHogMessageQuery(DbQueryContext context, PostHogEvent postHogEvent) : base(context)
        {
            this.postHogEvent = postHogEvent;
        }

        protected override Unit ExecuteQuery()
        {
            var dbContext = CreateDbContext();
            // Only the name, time stamp and properties are stored. The event's identity is dropped
            // here and is filled in again from the user row when the messages are read.
            var dbUnsentMessage = new UnsentPostHogMessage
            {
                Name = postHogEvent.Name,
                TimeStamp = postHogEvent.TimeStamp,
                Properties = postHogEvent.Properties
            };

            dbContext.UnsentPostHogMessages.Add(dbUnsentMessage);
            dbContext.SaveChanges();
            return Unit.Default;
        }
    }
}
