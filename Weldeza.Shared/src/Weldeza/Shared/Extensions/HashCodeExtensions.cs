using System;
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class HashCodeExtensions
    {
        public static HashCode Combine(object[] values)
        {
            var hashCode = new HashCode();
            foreach (var value in values)
                hashCode.Add(value);
            return hashCode;
        }

        /// <summary>
        /// Adds the values in order to the hash code and returns the resulting hash.
        /// </summary>
        public static int Combine(this HashCode hashCode, params object[] values)
        {
            foreach (var value in values)
                hashCode.Add(value);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Adds the items independently of their order, so equal sets hash alike.
        /// </summary>
        public static HashCode CombineItems<T>(this HashCode hashCode, IEnumerable<T> items)
        {
            hashCode.Add((items ?? Enumerable.Empty<T>()).Aggregate(0, (sum, item) => unchecked(sum + (item?.GetHashCode() ?? 0))));
            return hashCode;
        }
    }
}
