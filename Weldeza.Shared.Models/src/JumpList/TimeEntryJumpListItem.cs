/*
 * Describes one time entry offered in a jump list, with a comparer that judges entries by their
 * values, including the tag sequence. The From factory fills the optional fields with defaults, so
 * callers can pass only a description. The comparer's hash is built from the same fields as its
 * equality, so items behave consistently in hashed collections and inside
 * JumpListDataEqualityComparer.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.JumpList;

public record TimeEntryJumpListItem (string Description, string? ProjectName, string? TaskName, string? ClientName, string? WorkspaceName, string? OrganizationName, IEnumerable<string> TagNames, bool? IsBillable)
{
    /// <summary>
    /// A null tags argument becomes an empty sequence, so TagNames is never null for items built
    /// here. isBillable defaults to false, not null.
    /// </summary>
    public static TimeEntryJumpListItem From(string description,
                                             string? projectName = null,
                                             string? taskName = null,
                                             string? clientName = null,
                                             string? workspaceName = null,
                                             string? organizationName = null,
                                             IEnumerable<string>? tags = null,
                                             bool? isBillable = false)
        => new(description, projectName, taskName, clientName, workspaceName, organizationName, tags ?? Enumerable.Empty<string>(), isBillable);
}

public class TimeEntryJumpListItemEqualityComparer : IEqualityComparer<TimeEntryJumpListItem>
{
    public bool Equals(TimeEntryJumpListItem x, TimeEntryJumpListItem y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        return x.Description == y.Description
            && x.ProjectName == y.ProjectName
            && x.TaskName == y.TaskName
            && x.ClientName == y.ClientName
            && x.WorkspaceName == y.WorkspaceName
            && x.OrganizationName == y.OrganizationName
            && x.TagNames.SequenceEqual(y.TagNames)
            && x.IsBillable == y.IsBillable;
    }

    /// <summary>
    /// Every field that Equals checks is fed into the hash, so equal items always hash alike.
    /// </summary>
    public int GetHashCode(TimeEntryJumpListItem obj)
    {
        var hashCode = new System.HashCode();

        hashCode.Add(obj.Description);
        hashCode.Add(obj.ProjectName);
        hashCode.Add(obj.TaskName);
        hashCode.Add(obj.ClientName);
        hashCode.Add(obj.WorkspaceName);
        hashCode.Add(obj.OrganizationName);
        hashCode.Add(obj.IsBillable);
        // Tags are hashed individually and in sequence, matching the element-wise comparison in
        // Equals.
        obj.TagNames.ForEach(hashCode.Add);

        return hashCode.ToHashCode();
    }
}
