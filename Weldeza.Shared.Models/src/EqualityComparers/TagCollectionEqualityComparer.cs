/*
 * Compares tag collections by tag id alone, ignoring every other tag member, and exposes one
 * shared instance for reuse.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.EqualityComparers;

public class TagCollectionEqualityComparer : IEqualityComparer<IEnumerable<Tag>>
{
    public static TagCollectionEqualityComparer Instance { get; } = new();

    public bool Equals(IEnumerable<Tag> tags1, IEnumerable<Tag> tags2)
    {
        if (ReferenceEquals(tags1, tags2))
            return true;

        if (tags1 is null || tags2 is null)
            return false;

        return tags1.Select(t => t.Id).SetEquals(tags2.Select(t => t.Id));
    }

    /// <summary>
    /// XOR makes the hash independent of order: ids hashing to 5 and 3 give 6 either way, and an
    /// empty collection gives 0.
    /// </summary>
    public int GetHashCode(IEnumerable<Tag> tags)
        => tags.Aggregate(0, (current, tag) => current ^ tag.Id.GetHashCode());
}
