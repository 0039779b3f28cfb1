/*
 * Decides whether two time entries match while forgiving small differences in their start times.
 * Equals checks identity and nulls first. It then requires the same description, project, task,
 * tag ids, billability, workspace, duration and shared user ids, with starts no more than 100
 * milliseconds apart. The class does not implement IEqualityComparer, so callers use Instance or a
 * new object directly.
 */
using System;

namespace Weldeza.Shared.Models.EqualityComparers;

public class TimeEntryWithStartTimeToleranceEqualityComparer
{
    public static TimeEntryWithStartTimeToleranceEqualityComparer Instance { get; } = new();

    private readonly TagCollectionEqualityComparer tagsComparer;

    public TimeEntryWithStartTimeToleranceEqualityComparer()
    {
        tagsComparer = TagCollectionEqualityComparer.Instance;
    }

    public bool Equals(TimeEntry te1, TimeEntry te2)
    {
        if (ReferenceEquals(te1, te2))
            return true;

        if (te1 is null || te2 is null)
            return false;

        var startTimeTolerance = TimeSpan.FromMilliseconds(100);

        return te1.Description.Equals(te2.Description)
               && te1.Project?.Id == te2.Project?.Id
               && te1.Task?.Id == te2.Task?.Id
               && tagsComparer.Equals(te1.Tags, te2.Tags)
               && te1.IsBillable == te2.IsBillable
               && te1.WorkspaceId == te2.WorkspaceId
               && te1.Duration == te2.Duration
               && te1.SharedWithServerUserIds.SetEquals(te2.SharedWithServerUserIds)
               && Math.Abs((te1.Start - te2.Start).TotalMilliseconds) <= startTimeTolerance.TotalMilliseconds;
    }

    public int GetHashCode(TimeEntry obj)
    {
        var hashCode = new HashCode();
        hashCode.Add(obj.Description);
        hashCode.Add(obj.WorkspaceId);
        hashCode.Add(obj.Project?.Id);
        hashCode.Add(obj.Task?.Id);
        hashCode.Add(obj.IsBillable);
        hashCode.Add(tagsComparer.GetHashCode(obj.Tags));
        hashCode.Add(obj.Duration);
        hashCode.Add(obj.Start);
        hashCode.Add(obj.SharedWithServerUserIds);
        return hashCode.ToHashCode();
    }
}
