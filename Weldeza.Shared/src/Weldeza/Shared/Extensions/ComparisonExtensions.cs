/*
 * Reconciles two collections by key: each key lands in both, primary only or secondary only, and
 * one matching callback runs per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Shared.Extensions;

public static class ComparisonExtensions
{
    public static void CompareWith<TA, TB, TC>(
        this IEnumerable<TA> primary,
        IEnumerable<TB> secondary,
        Func<TA, TC> primaryKeySelector,
        Func<TB, TC> secondaryKeySelector,
        Action<TA> add,
        Action<TA, TB> update,
        Action<TB> delete)
    {
        // ToDictionary throws on a duplicate or null key, so keys must be unique on each side.
        var primaryDictionary = primary.ToDictionary(i => primaryKeySelector(i));
        var secondaryDictionary = secondary.ToDictionary(i => secondaryKeySelector(i));

        // The set holds each key once, so no callback runs twice for the same key.
        var allKeys = primaryDictionary.Keys.Concat(secondaryDictionary.Keys).ToHashSet();

        foreach (var key in allKeys)
        {
            var primaryFound = primaryDictionary.TryGetValue(key, out var primaryItem);
            var secondaryFound = secondaryDictionary.TryGetValue(key, out var secondaryItem);

            // Null callbacks are skipped, and the last branch handles keys found only in
            // secondary.
            if (primaryFound && secondaryFound) update?.Invoke(primaryItem, secondaryItem);
            else if (primaryFound) add?.Invoke(primaryItem);
            else delete?.Invoke(secondaryItem);
        }
    }
}
