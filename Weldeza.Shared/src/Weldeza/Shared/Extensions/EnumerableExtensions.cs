using System;
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Any stops at the first item, so at most one item is enumerated.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> items) => !items.Any();

        /// <summary>
        /// Pairs the items of both sequences that have the same key.
        /// </summary>
        public static IEnumerable<TResult> Join<T, TKey, TResult>(this IEnumerable<T> items, IEnumerable<T> other, Func<T, TKey> key, Func<T, T, TResult> resultSelector)
            => items.Join(other, key, key, resultSelector);

        /// <summary>
        /// Pairs each item with its position, starting at 0.
        /// </summary>
        public static IEnumerable<(T Item, int Index)> Indexed<T>(this IEnumerable<T> items)
            => items.Select((item, index) => (item, index));

        /// <summary>
        /// Null for an empty list, so a following ?. skips the work.
        /// </summary>
        public static System.Collections.Immutable.ImmutableList<T> ToNullIfEmpty<T>(this System.Collections.Immutable.ImmutableList<T> items)
            => items.IsEmpty ? null : items;

        public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate) => !items.Any(predicate);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// A null sequence counts as empty. Order and duplicates are ignored, so [1, 1, 2] equals
        /// [2, 1].
        /// </summary>
        public static bool SetEquals<T>(this IEnumerable<T> items, IEnumerable<T> other)
            => new HashSet<T>(items ?? Enumerable.Empty<T>()).SetEquals(other ?? Enumerable.Empty<T>());

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> sequences)
            => sequences.SelectMany(sequence => sequence);

        public static IEnumerable<T> WhereNot<T>(this IEnumerable<T> items, Func<T, bool> predicate)
            => items.Where(item => !predicate(item));

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) => items.Where(item => item != null);

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : struct
            => items.Where(item => item.HasValue).Select(item => item.Value);

        /// <summary>
        /// Null items become empty strings.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

        /// <summary>
        /// Uses lastSeparator before the last item: "a, b and c".
        /// </summary>
        public static string Join<T>(this IEnumerable<T> items, string separator, string lastSeparator)
        {
            // Materialised once, so the source is enumerated a single time.
            var texts = items.Select(item => $"{item}").ToList();
            // With 0 or 1 items there is nothing to put lastSeparator before: [] gives "" and
            // ["a"] gives "a".
            return texts.Count < 2
                ? string.Join(separator, texts)
                : string.Join(separator, texts.Take(texts.Count - 1)) + lastSeparator + texts[^1];
        }

        /// <summary>
        /// OrderBy is stable, so strings that differ only in case keep their input order.
        /// </summary>
        public static IEnumerable<string> SortIgnoringCase(this IEnumerable<string> items)
            => items.OrderBy(item => item, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Uses the default comparer. Items that are not comparable throw when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> Ordered<T>(this IEnumerable<T> items) => items.OrderBy(item => item);

        /// <summary>
        /// Generic pipe: value.Apply(f) is f(value).
        /// </summary>
        public static TOut Apply<TIn, TOut>(this TIn value, Func<TIn, TOut> function) => function(value);
    }
}
