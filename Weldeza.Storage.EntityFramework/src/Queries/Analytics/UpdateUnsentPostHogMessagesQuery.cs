/*
 * Records the result of a send attempt for stored unsent messages, picked by their local ids. Each
 * matching row's retry count goes up by one. A row is deleted on success, or once the count
 * reaches the limit, and all changes are saved in one call.
 */
using System;
using System.Linq;
using System.Reactive;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Analytics
{
    internal sealed class UpdateUnsentPostHogMessagesQuery : DbQuery<Unit>
    {
        private const int maxRetryAttempts = 3;

        private readonly long[] databaseIds;
        private readonly bool isSuccess;
        
        public UpdateUnsentPostHogMessagesQuery(DbQueryContext context, long[] databaseIds, bool isSuccess) : base(context)
        {
            // A null id array is treated as empty, so no rows match and nothing changes.
            this.databaseIds = databaseIds ?? Array.Empty<long>();
            this.isSuccess = isSuccess;
        }

        protected override Unit ExecuteQuery()
        {
            var dbContext = CreateDbContext();

            var messagesToModify = dbContext.UnsentPostHogMessages
                .WhereLocalIdIn(databaseIds)
                .ToList();

            foreach (var msg in messagesToModify)
            {
                msg.RetryAttempts++;
                // With a limit of 3, a failure for a row at RetryAttempts 2 raises it to 3 and
                // removes the row. Failures at 0 or 1 keep the row with the higher count.
                if (isSuccess || msg.RetryAttempts == maxRetryAttempts)
                    dbContext.UnsentPostHogMessages.Remove(msg);
            }

            dbContext.SaveChanges();
            return Unit.Default;
        }
    }
}
