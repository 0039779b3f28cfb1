/*
 * Captures what a time entry describes, leaving out its timing, so entries with the same
 * description, workspace, project, task, billability and tags compare and hash as equal.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers
{
    public class TimeEntryBlueprint
    {
        public string Description { get; }
        public long WorkspaceId { get; }
        public long? ProjectId { get; }
        public long? TaskId { get; }
        public bool IsBillable { get; }
        public ImmutableList<long> TagsIds { get; }

        public TimeEntryBlueprint(TimeEntry timeEntry)
        {
            Description = timeEntry.Description;
            WorkspaceId = timeEntry.WorkspaceId;
            ProjectId = timeEntry.ProjectId;
            TaskId = timeEntry.TaskId;
            TagsIds = timeEntry.TagsIds;
            IsBillable = timeEntry.IsBillable;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is TimeEntryBlueprint other))
                return false;

            // Description uses ordinal, case-sensitive string comparison. Tag ids go through
            // SetEquals rather than a sequence comparison.
            return Description == other.Description
                   && WorkspaceId == other.WorkspaceId
                   && ProjectId == other.ProjectId
                   && TaskId == other.TaskId
                   && IsBillable == other.IsBillable
                   && TagsIds.SetEquals(other.TagsIds);
        }

        /// <summary>
        /// Must stay consistent with Equals. Whatever CombineItems does with TagsIds has to give
        /// the same hash for any two tag lists that SetEquals accepts. Otherwise equal blueprints
        /// would land in different buckets of a dictionary or grouping.
        /// </summary>
        public override int GetHashCode()
            => HashCodeExtensions.Combine(new object[]
            {
                Description, WorkspaceId, ProjectId, TaskId, IsBillable,
            })
            .CombineItems(TagsIds)
            .ToHashCode();
    }
}
