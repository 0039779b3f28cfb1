using System;
using System.Threading.Tasks;

namespace Weldeza.Shared.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// ConfigureAwait(false) means the selector may run off the caller's synchronization
        /// context.
        /// </summary>
        public static async Task<TOut> Select<T, TOut>(this Task<T> task, Func<T, TOut> selector)
            => selector(await task.ConfigureAwait(false));

        /// <summary>
        /// Any exception from the call gives default(T) instead.
        /// </summary>
        public static async Task<T> ReturnDefaultOnFailure<T>(Func<Task<T>> call)
        {
            try
            {
                // call() is inside the try, so an exception thrown before the task is returned is
                // caught as well as a faulted task. Cancellation also gives default.
                return await call().ConfigureAwait(false);
            }
            catch
            {
                return default;
            }
        }
    }
}
