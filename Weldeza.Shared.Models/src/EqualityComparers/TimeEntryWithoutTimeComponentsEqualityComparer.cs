/*
 * Treats two time entries as equal when their content matches, ignoring start, duration and shared
 * users. Tags are compared by id through the shared tag comparer.
 */
using System;
using System.Collections.Generic;

namespace Weldeza.Shared.Models.EqualityComparers;

public class TimeEntryWithoutTimeComponentsEqualityComparer : IEqualityComparer<TimeEntry>
{
    public static TimeEntryWithoutTimeComponentsEqualityComparer Instance { get; } = new();

    private readonly TagCollectionEqualityComparer tagsComparer;

    public TimeEntryWithoutTimeComponentsEqualityComparer()
    {
        tagsComparer = TagCollectionEqualityComparer.Instance;
    }

    public bool Equals(TimeEntry te1, TimeEntry te2)
    {
        if (ReferenceEquals(te1, te2))
            return true;

        if (te1 is null || te2 is null)
            return false;

        // Exact runtime types must match, so an instance of a TimeEntry subtype never equals a
        // plain TimeEntry with the same field values.
        return te1.GetType() == te2.GetType()
               && te1.Description.Equals(te2.Description)
               && te1.Project?.Id == te2.Project?.Id
               && te1.Task?.Id == te2.Task?.Id
               && tagsComparer.Equals(te1.Tags, te2.Tags)
               && te1.IsBillable == te2.IsBillable
               && te1.WorkspaceId == te2.WorkspaceId;
    }

    /// <summary>
    /// Combines the same members that Equals compares, with tags folded in through the
    /// order-independent XOR hash of their ids.
    /// </summary>
    public int GetHashCode(TimeEntry obj)
        => HashCode.Combine(
            obj.GetType(),
            obj.Description,
            obj.WorkspaceId,
            obj.Project?.Id,
            obj.Task?.Id,
            obj.IsBillable,
            tagsComparer.GetHashCode(obj.Tags)
        );
}
