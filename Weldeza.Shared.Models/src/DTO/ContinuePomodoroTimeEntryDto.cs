/*
 * Copies a time entry's id, description, workspace, project, task, billable flag and tag ids,
 * together with a chosen continue mode, into an immutable record.
 */
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO
{
    public record ContinuePomodoroTimeEntryDto(
        long Id,
        string Description,
        long WorkspaceId,
        long? ProjectId,
        long? TaskId,
        bool IsBillable,
        IEnumerable<long> TagsIds,
        ContinueTimeEntryMode ContinueMode)
    {
        /// <summary>
        /// Returns null when no entry is given; a null tag list becomes an empty sequence, so
        /// TagsIds is never null.
        /// </summary>
        public static ContinuePomodoroTimeEntryDto? From(TimeEntry? timeEntry, ContinueTimeEntryMode continueMode) =>
            timeEntry is null
                ? null
                : new(
                    timeEntry.Id,
                    timeEntry.Description,
                    timeEntry.WorkspaceId,
                    timeEntry.ProjectId,
                    timeEntry.TaskId,
                    timeEntry.IsBillable,
                    timeEntry.TagsIds ?? Enumerable.Empty<long>(),
                    continueMode);
    }
}
