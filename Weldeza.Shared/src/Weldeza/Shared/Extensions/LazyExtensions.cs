using System;

namespace Weldeza.Shared.Extensions
{
    public static class LazyExtensions
    {
        /// <summary>
        /// A lazy value built from this one's value when it is first read.
        /// </summary>
        public static Lazy<TOut> Select<T, TOut>(this Lazy<T> lazy, Func<T, TOut> selector)
            => new Lazy<TOut>(() => selector(lazy.Value));

        /// <summary>
        /// Disposes the value only if it was ever created.
        /// </summary>
        public static void DisposeIfCreated<T>(this Lazy<T> lazy) where T : IDisposable
        {
            if (lazy.IsValueCreated)
                lazy.Value?.Dispose();
        }
    }
}
