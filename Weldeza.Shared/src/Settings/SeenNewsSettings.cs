/*
 * Tracks seen news ids as a set of GUIDs, loaded from a pipe-separated string and written back
 * through ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Settings;

public class SeenNewsSettings
{
    public static SeenNewsSettings Default => new SeenNewsSettings("");

    private readonly HashSet<Guid> seenNewsIds = new HashSet<Guid>();

    public SeenNewsSettings(string storedValue)
    {
        if (string.IsNullOrEmpty(storedValue))
            return;

        // Guid.Parse throws on any malformed segment, and repeated ids collapse into one entry.
        seenNewsIds = storedValue.Split("|").Select(Guid.Parse).ToHashSet();
    }

    public void MarkAsSeen(Guid id) => seenNewsIds.Add(id);

    public bool IsSeen(Guid id) => seenNewsIds.Contains(id);

    /// <summary>
    /// Keeps only the ids also found in the given sequence and drops the rest.
    /// </summary>
    public void RemoveObsoleteLocalNewsItems(IEnumerable<Guid> ids) => seenNewsIds.IntersectWith(ids);

    public override string ToString() => seenNewsIds.Join("|");
}
