/*
 * Declares immutable positional records carrying the fields to update a goal, a project, a time
 * entry, or a group of time entries identified by an array of Ids.
 */
using System;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.Shared.Models.DTO
{
    public record UpdateGoalDto(
            long Id,
            string Name,
            GoalIcon Icon,
            TimeSpan Target,
            GoalComparison Comparison,
            DateTimeOffset? EndDate);
    
    public record UpdateProjectDto(
            long Id,
            string Name,
            bool IsPrivate,
            string Color,
            long? ClientId);
    
    public record UpdateTimeEntryDto(
        long Id,
        string Description,
        DateTimeOffset Start,
        long? Duration,
        long WorkspaceId,
        long? ProjectId,
        long? TaskId,
        bool IsBillable,
        long[] TagsIds,
        long[] SharedWithServerUserIds);
    
    /// <summary>
    /// Unlike the single-entry record, this one has no Start, Duration or SharedWithServerUserIds,
    /// only one shared set of fields beside the Ids array.
    /// </summary>
    public record UpdateTimeEntryGroupDto(
        long[] Ids,
        string Description,
        long WorkspaceId,
        long? ProjectId,
        long? TaskId,
        bool IsBillable,
        long[] TagsIds);
}
