using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Weldeza.Storage.EntityFramework.Utilities
{
    /// <summary>
    /// Lets the change tracker see edits made inside a set column: two sets are equal when they
    /// hold the same items, and the snapshot is a copy.
    /// </summary>
    internal class HashSetValueComparer<T> : ValueComparer<HashSet<T>>
    {
        public HashSetValueComparer()
            : base(
                (left, right) => left == null ? right == null : right != null && left.SetEquals(right),
                set => set == null ? 0 : set.Aggregate(0, (hash, item) => hash ^ item.GetHashCode()),
                set => set == null ? null : new HashSet<T>(set))
        {
        }
    }
}
