/*
 * Runs a query's asynchronous work on the context's scheduler and returns, at once, a task that
 * completes later with the result. On failure the error is logged and the task fails. A
 * LocalEntityMissingDuringSyncException passes through unchanged. Any other exception is wrapped
 * in a DatabaseQueryException with the query type and a stack trace.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class AsyncDbQuery<T> : DbQueryBase<Task<T>>
    {
        private readonly IScheduler scheduler;

        protected abstract Task<T> ExecuteQueryAsync();

        public AsyncDbQuery(DbQueryContext context)
            : base(context)
        {
            scheduler = context.Scheduler;
        }

        public override Task<T> Execute()
        {
            LogQuery();

            var taskCompletionSource = new TaskCompletionSource<T>();

            // Taken here, before the work is scheduled, and passed later into the wrapping
            // exception.
            var stackTrace = GetStackTrace();

            scheduler.ScheduleAsync(async (scheduler, cancellationToken) =>
            {
                try
                {
                    var result = await ExecuteQueryAsync();
                    taskCompletionSource.SetResult(result);
                }
                catch (Exception exception)
                {
                    LogQueryError(exception);

                    // This exception type reaches callers unwrapped, so they can catch it
                    // directly.
                    if (exception is LocalEntityMissingDuringSyncException)
                    {
                        taskCompletionSource.SetException(exception);
                    }
                    else
                    {
                        taskCompletionSource.SetException(
                            new DatabaseQueryException(GetType(), stackTrace, exception));
                    }
                }

                return System.Reactive.Disposables.Disposable.Empty;
            });

            return taskCompletionSource.Task;
        }
    }
}
