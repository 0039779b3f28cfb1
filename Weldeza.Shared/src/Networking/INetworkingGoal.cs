/*
 * Goal as received from the server: its owner, name and icon, optional tag, billable and project
 * filters, and a target in seconds checked according to Comparison. It also carries its recurrence
 * and the window and tracked seconds of the current recurrence.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.Shared.Models.Networking;

public interface INetworkingGoal : IIdentifiable, IWorkspaceRelated, IDeletable, IProjectsRelated
{
    long UserId { get; }
    string Name { get; }
    GoalIcon Icon { get; }
    IEnumerable<long> TagIds { get; }
    bool? IsBillable { get; }
    long TargetSeconds { get; }
    GoalComparison Comparison { get; }
    GoalRecurrence Recurrence { get; }
    GoalStatus Status { get; }
    DateTimeOffset StartDate { get; }
    DateTimeOffset? EndDate { get; }
    bool IsActive { get; }
    int Streak { get; }
    DateTimeOffset? LastNotifiedAt { get; }
    /// <summary>
    /// This is the only goal member with a setter, so callers can change it after the goal is
    /// built.
    /// </summary>
    DateTimeOffset? LastCompletedRecurrenceEndDate { get; set; }
    long? CurrentRecurrenceTrackedSeconds { get; }
    DateTimeOffset? CurrentRecurrenceStartDate { get; }
    DateTimeOffset? CurrentRecurrenceEndDate { get; }
    GoalPermission[] Permissions { get; }
}
