/*
 * Runs a database query that returns no result on the context's scheduler and reports the outcome
 * through the returned Task. Execute logs the query, schedules ExecuteQuery under the shared
 * Exclusive lock, and completes the task with success or a translated exception.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class DbQuery : DbQueryBase<Task>, Storage.Queries.IQuery
    {
        private readonly IScheduler scheduler;

        protected DbQuery(DbQueryContext context)
            : base(context)
        {
            scheduler = context.Scheduler;
        }

        public override Task Execute()
        {
            LogQuery();

            var taskCompletionSource = new TaskCompletionSource();
            var stackTrace = GetStackTrace();

            scheduler.Schedule(() =>
            {
                try
                {
                    // Exclusive is static, so this serializes against every query instance,
                    // including DbQuery<T> subclasses.
                    lock (DbQueryContext.Exclusive)
                        ExecuteQuery();
                    // The task is completed after the lock is released, so continuations that run
                    // inline here don't hold Exclusive.
                    taskCompletionSource.SetResult();
                }
                catch (Exception exception)
                {
                    LogQueryError(exception);

                    switch (exception)
                    {
                        case LocalEntityMissingDuringSyncException:
                            // Passed through unwrapped so callers can catch it by its own type;
                            // any other error is wrapped together with the query's type.
                            taskCompletionSource.SetException(exception);
                            break;
                        default:
                            taskCompletionSource.SetException(new DatabaseQueryException(GetType(), stackTrace, exception));
                            break;
                    }
                }
            });

            return taskCompletionSource.Task;
        }

        protected abstract void ExecuteQuery();
    }
}
