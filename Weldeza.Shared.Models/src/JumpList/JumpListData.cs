/*
 * Holds the recent, favorite and frequent jump-list entries, and compares two such snapshots by
 * content, item by item in order, rather than by list reference.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Weldeza.Shared.Models.JumpList;

public record JumpListData(ImmutableList<TimeEntryJumpListItem> Recent, ImmutableList<TimeEntryJumpListItem> Favorites, ImmutableList<TimeEntryJumpListItem> Frequent);

public class JumpListDataEqualityComparer : IEqualityComparer<JumpListData>
{
    public bool Equals(JumpListData x, JumpListData y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        // Each of the three lists must match element for element in the same order under the item
        // comparer, so a reordered list counts as a different snapshot.
        return x.Recent.SequenceEqual(y.Recent, jumpListItemComparer)
            && x.Favorites.SequenceEqual(y.Favorites, jumpListItemComparer)
            && x.Frequent.SequenceEqual(y.Frequent, jumpListItemComparer);
    }

    private static readonly TimeEntryJumpListItemEqualityComparer jumpListItemComparer = new();

    /// <summary>
    /// Hashes every item of all three lists in order through the same item comparer, so snapshots
    /// that Equals accepts produce the same hash.
    /// </summary>
    public int GetHashCode(JumpListData obj)
    {
        var hashCode = new System.HashCode();

        obj.Recent.ForEach(f => hashCode.Add(f, jumpListItemComparer));
        obj.Favorites.ForEach(f => hashCode.Add(f, jumpListItemComparer));
        obj.Frequent.ForEach(f => hashCode.Add(f, jumpListItemComparer));

        return hashCode.ToHashCode();
    }
}
