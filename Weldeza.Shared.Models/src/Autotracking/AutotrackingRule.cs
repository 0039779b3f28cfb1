/*
 * Base class for autotracking rules. It holds the id, the enabled flag, the time entry values a
 * rule carries (description, workspace, project, client, task, billable, tags) and two start
 * options. Each subclass supplies its kind and a clone hook for its own fields. Clone then copies
 * the shared fields onto that new instance. Equality checks the id, the kind and most shared
 * fields, and subclasses prepend their own checks.
 */
using System;
using System.Collections.Immutable;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Autotracking
{
    public abstract class AutotrackingRule : IEquatable<AutotrackingRule>
    {
        public abstract AutotrackingRuleType Type { get; }

        /// <summary>
        /// Must return a new instance of the subclass with its own fields set. Clone fills in every
        /// base field afterwards, so the hook need not copy them.
        /// </summary>
        protected abstract AutotrackingRule CloneRule();

        public long Id { get; }

        public bool Enabled { get; set; }

        public string? Description { get; set; }

        public long? WorkspaceId { get; set; }

        public string? WorkspaceName { get; set; }

        public long? ProjectId { get; set; }

        public string? ProjectName { get; set; }

        public string? ProjectColor { get; set; }

        public string? ClientName { get; set; }

        public long? TaskId { get; set; }

        public string? TaskName { get; set; }

        public bool IsBillable { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so Equals can call SetEquals on it directly.
        /// </summary>
        public ImmutableList<long> TagsIds { get; set; } = ImmutableList.Create<long>();

        public bool SkipWhenTimerIsRunning { get; set; }

        public bool StartWithoutConfirmation { get; set; }

        protected AutotrackingRule(long id)
        {
            Id = id;
            // New rules start enabled. Clone overwrites this with the source rule's value.
            Enabled = true;
        }

        public AutotrackingRule Clone()
        {
            var cloned = CloneRule();
            cloned.Enabled = Enabled;
            cloned.Description = Description;
            cloned.WorkspaceId = WorkspaceId;
            cloned.WorkspaceName = WorkspaceName;
            cloned.ProjectId = ProjectId;
            cloned.ProjectName = ProjectName;
            cloned.ProjectColor = ProjectColor;
            cloned.ClientName = ClientName;
            cloned.TaskId = TaskId;
            cloned.TaskName = TaskName;
            cloned.IsBillable = IsBillable;
            // Both rules hold the same immutable list instance. Assigning a new list to one rule
            // does not change the other.
            cloned.TagsIds = TagsIds;
            cloned.SkipWhenTimerIsRunning = SkipWhenTimerIsRunning;
            cloned.StartWithoutConfirmation = StartWithoutConfirmation;
            return cloned;
        }

        /// <summary>
        /// Tag ids are compared as sets, so [3, 1] equals [1, 3, 3].
        /// </summary>
        public virtual bool Equals(AutotrackingRule rule)
            => Id == rule.Id
            && Type == rule.Type
            && Enabled == rule.Enabled
            && Description == rule.Description
            && WorkspaceId == rule.WorkspaceId
            && ProjectId == rule.ProjectId
            && ProjectName == rule.ProjectName
            && ProjectColor == rule.ProjectColor
            && ClientName == rule.ClientName
            && TaskId == rule.TaskId
            && TaskName == rule.TaskName
            && IsBillable == rule.IsBillable
            && TagsIds.SetEquals(rule.TagsIds)
            && SkipWhenTimerIsRunning == rule.SkipWhenTimerIsRunning
            && StartWithoutConfirmation == rule.StartWithoutConfirmation;

        public override string ToString()
        {
            // Example: Description "Standup", ProjectName "Team" and a blank TaskName give
            // "Standup - Team". A blank description starts the text with "no description" instead.
            var result = string.IsNullOrWhiteSpace(Description) ? "no description" : Description;
            if (!string.IsNullOrWhiteSpace(ProjectName))
                result += $" - {ProjectName}";
            if (!string.IsNullOrWhiteSpace(TaskName))
                result += $" : {TaskName}";

            return result;
        }
    }
}
