using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Storage.EntityFramework.Mappings
{
    internal static partial class ModelMapping
    {
        /// <summary>
        /// Maps every item at once, so a query is read while its context is still open.
        /// </summary>
        public static IEnumerable<TDestination> ProjectTo<TSource, TDestination>(this IEnumerable<TSource> source)
            => source.Select(item => mapper.Map<TSource, TDestination>(item)).ToList();
    }
}
