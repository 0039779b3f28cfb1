/*
 * Reads up to a fixed number of stored, unsent analytics events, oldest first, and turns them into
 * model messages. Every event gets the server id of the single local user row as its identity,
 * because the stored rows do not keep one.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models.Analytics;
using DbUnsentPostHogMessage = Weldeza.Storage.EntityFramework.Entities.UnsentPostHogMessage;

namespace Weldeza.Storage.EntityFramework.Queries.Analytics
{
    internal sealed class GetUnsentPostHogMessagesQuery : DbQuery<ImmutableList<UnsentPostHogMessage>>
    {
        /// <summary>
        /// Caps one batch. With 1500 stored rows, a call returns the 1000 oldest, and the rest wait
        /// for a later call.
        /// </summary>
        private const int limitPerRequest = 1000;

        public GetUnsentPostHogMessagesQuery(DbQueryContext context) : base(context)
        {
        }

        protected override ImmutableList<UnsentPostHogMessage> ExecuteQuery()
        {
            using (var dbContext = CreateDbContext())
            {
                // SingleOrDefault throws if there is more than one user row. If there is none,
                // userId is the default value. That same id is then put on every returned event.
                var userId = dbContext.Users.Select(u => u.ServerId).SingleOrDefault();
                return dbContext.UnsentPostHogMessages
                    .AsNoTracking()
                    .OrderBy(msg => msg.TimeStamp)
                    .Take(limitPerRequest)
                    .AsEnumerable()
                    .Select(msg => toModelMessage(msg, userId))
                    .ToImmutableList();
            }
        }

        private UnsentPostHogMessage toModelMessage(
            DbUnsentPostHogMessage dbUnsentMessage,
            long? identity)
            => new UnsentPostHogMessage(
                dbUnsentMessage.Id,
                new PostHogEvent(
                    identity,
                    dbUnsentMessage.Name,
                    dbUnsentMessage.TimeStamp,
                    dbUnsentMessage.Properties));
    }
}
