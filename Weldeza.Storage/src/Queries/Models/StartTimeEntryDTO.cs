/*
 * Immutable set of values for starting a time entry, all fixed in the constructor. ProjectId and
 * TaskId are nullable, while WorkspaceId is always present.
 */
using System;

namespace Weldeza.Storage.Queries.Models
{
    public sealed class StartTimeEntryDTO
    {
        public string Description { get; }

        public bool IsBillable { get; }
        public long WorkspaceId { get; }
        public long? ProjectId { get; }
        public long? TaskId { get; }
        /// <summary>
        /// The array is stored as passed, so later changes to the caller's array show through this
        /// property.
        /// </summary>
        public long[] TagIds { get; }
        public DateTimeOffset StartTime { get; }

        public StartTimeEntryDTO(string description, bool isBillable, long workspaceId, long? projectId, long? taskId, long[] tagIds, DateTimeOffset startTime)
        {
            Description = description;
            IsBillable = isBillable;
            WorkspaceId = workspaceId;
            ProjectId = projectId;
            TaskId = taskId;
            TagIds = tagIds;
            StartTime = startTime;
        }
    }
}
