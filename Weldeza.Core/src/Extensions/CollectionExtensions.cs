using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// A copy that later changes to the source cannot reach.
        /// </summary>
        public static ImmutableList<T> ToNewImmutableList<T>(this IEnumerable<T> items)
            => ImmutableList.CreateRange(items ?? Array.Empty<T>());

        /// <summary>
        /// Every stored entity of a kind that storage keeps as one list; so far the autotracking
        /// rules.
        /// </summary>
        public static IQuery<Task<ImmutableList<T>>> GetAll<T>(this IDatabaseQueryFactory databaseQueryFactory)
        {
            if (typeof(T) == typeof(AutotrackingRule))
                return (IQuery<Task<ImmutableList<T>>>)databaseQueryFactory.Autotracking.GetAutotrackingRules();

            throw new NotSupportedException($"There is no query for all entities of type {typeof(T).Name}.");
        }
    }
}
