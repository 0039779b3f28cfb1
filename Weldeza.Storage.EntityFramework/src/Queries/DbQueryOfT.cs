/*
 * Result-returning counterpart of DbQuery: ExecuteQuery runs on the context's scheduler under the
 * shared Exclusive lock, and its return value or translated exception completes the returned
 * Task<T>. Execute hands back the task without waiting for the query.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class DbQuery<T> : DbQueryBase<Task<T>>
    {
        private readonly IScheduler scheduler;

        protected DbQuery(DbQueryContext context)
            : base(context)
        {
            scheduler = context.Scheduler;
        }

        public override Task<T> Execute()
        {
            LogQuery();

            var taskCompletionSource = new TaskCompletionSource<T>();
            var stackTrace = GetStackTrace();

            scheduler.Schedule(() =>
            {
                try
                {
                    T result;
                    // This is the same static lock that DbQuery uses, so queries with and without
                    // results never run at the same time.
                    lock (DbQueryContext.Exclusive)
                        result = ExecuteQuery();
                    // The result is held in a local so the task is completed outside the lock.
                    taskCompletionSource.SetResult(result);
                }
                catch (Exception exception)
                {
                    LogQueryError(exception);

                    switch (exception)
                    {
                        case LocalEntityMissingDuringSyncException:
                            // Left unwrapped; every other exception becomes a
                            // DatabaseQueryException that carries the query type.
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

        protected abstract T ExecuteQuery();
    }
}
