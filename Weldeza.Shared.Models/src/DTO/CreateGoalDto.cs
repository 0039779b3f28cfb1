/*
 * Defines the immutable input for creating a goal: name, icon, target duration, comparison and
 * recurrence, optional billable flag and end date, and the project, task and tag ids within one
 * workspace.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.Shared.Models.DTO
{
    public record CreateGoalDto(
        string Name, 
        GoalIcon Icon,
        TimeSpan Target,
        GoalComparison Comparison,
        GoalRecurrence Recurrence,
        bool? IsBillable,
        DateTimeOffset? EndDate,
        IEnumerable<long> ProjectsIds,
        IEnumerable<long> TasksIds,
        IEnumerable<long> TagsIds,
        long WorkspaceId
    );
}
