using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class CollectionExtensions
    {
        public static IEnumerable<string> WhereNotNullOrEmpty(this IEnumerable<string> items)
            => items.Where(item => !string.IsNullOrEmpty(item));

        /// <summary>
        /// Share of the items that satisfy the predicate, 0 for no items.
        /// </summary>
        public static float Ratio<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var list = items.ToList();
            return list.Count == 0 ? 0 : (float)list.Count(predicate) / list.Count;
        }

        public static bool RemoveFirstWhere<T>(this List<T> items, Func<T, bool> predicate)
        {
            var index = items.FindIndex(item => predicate(item));
            if (index < 0) return false;
            items.RemoveAt(index);
            return true;
        }

        public static ImmutableList<T> ReplaceWhere<T>(this IEnumerable<T> items, Func<T, bool> predicate, Func<T, T> replacement)
            => items.Select(item => predicate(item) ? replacement(item) : item).ToImmutableList();

        /// <summary>
        /// Splits the items into those that satisfy the predicate and the rest, keeping order.
        /// </summary>
        public static (ImmutableList<T> matching, ImmutableList<T> rest) DistributeByPredicateToImmutable<T>(
            this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var lookup = items.ToLookup(predicate);
            return (lookup[true].ToImmutableList(), lookup[false].ToImmutableList());
        }

        /// <summary>
        /// From groups that each hold members, maps each member key to the groups holding it.
        /// </summary>
        public static Dictionary<TKey, List<TGroup>> ToInvertedCollectionDictionary<TGroup, TMember, TKey>(
            this IEnumerable<TGroup> groups, Func<TGroup, IEnumerable<TMember>> membersSelector, Func<TMember, TKey> keySelector)
            => groups
                .SelectMany(group => membersSelector(group).Select(member => (key: keySelector(member), group)))
                .GroupBy(pair => pair.key, pair => pair.group)
                .ToDictionary(grouping => grouping.Key, grouping => grouping.Distinct().ToList());

        /// <summary>
        /// A new set with the item removed if it was there, added otherwise; the set itself is
        /// left as it is.
        /// </summary>
        public static HashSet<T> Toggle<T>(this HashSet<T> set, T item)
        {
            var toggled = new HashSet<T>(set, set.Comparer);
            if (!toggled.Remove(item))
                toggled.Add(item);
            return toggled;
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.TryGetValue(key, out var existing))
                return existing;
            dictionary[key] = value;
            return value;
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            => key != null && dictionary.TryGetValue(key, out var value) ? value : default;

        /// <summary>
        /// Describes selected days: "every day", "weekdays", "weekends", "no days", or the short
        /// names of the selected days from the beginning of the week ("mon, wed, fri").
        /// </summary>
        public static string GetText(this IDictionary<DayOfWeek, bool> days, DayOfWeek beginningOfWeek)
        {
            var selected = Enumerable.Range(0, 7)
                .Select(offset => (DayOfWeek)(((int)beginningOfWeek + offset) % 7))
                .Where(day => days.TryGetValue(day, out var isSelected) && isSelected)
                .ToList();
            var weekend = new[] { DayOfWeek.Saturday, DayOfWeek.Sunday };

            return selected.Count switch
            {
                0 => "no days",
                7 => "every day",
                5 when selected.None(weekend.Contains) => "weekdays",
                2 when selected.All(weekend.Contains) => "weekends",
                _ => selected.Select(day => day.ToString()[..3].ToLowerInvariant()).Join(", ")
            };
        }
    }
}
