/*
 * Holds one autotracking rule as an immutable record: what it assigns (workspace, project, task,
 * tags, billing), how it starts, and a set of free-form string parameters. The explicit
 * constructor copies each argument straight into its property, except the parameters, whose keys
 * are rewritten to snake case on the way in. Deconstruct hands back the same twelve values in
 * constructor order, so positional patterns see the converted keys rather than the ones passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Networking
{
    public record NetworkingAutotrackingRule : IProjectRelated
    {
        public NetworkingAutotrackingRule(
            Guid Id,
            AutotrackingRuleType Type,
            bool Enabled,
            string Description,
            long? WorkspaceId,
            long? ProjectId,
            long? TaskId,
            IEnumerable<long> TagIds,
            bool Billable,
            bool SkipWhenTimerIsRunning,
            bool StartWithoutConfirmation,
            ImmutableDictionary<string, string> Parameters)
        {
            this.Id = Id;
            this.Type = Type;
            this.Enabled = Enabled;
            this.Description = Description;
            this.WorkspaceId = WorkspaceId;
            this.ProjectId = ProjectId;
            this.TaskId = TaskId;
            // The tag sequence is stored by reference as passed, not copied into a list.
            this.TagIds = TagIds;
            this.Billable = Billable;
            this.SkipWhenTimerIsRunning = SkipWhenTimerIsRunning;
            this.StartWithoutConfirmation = StartWithoutConfirmation;
            // Only this constructor converts keys; Parameters has no init accessor, so a
            // with-expression cannot replace it and keeps the already converted dictionary.
            this.Parameters = convertKeysToSnakeCase(Parameters);
        }

        public Guid Id { get; init; }

        public AutotrackingRuleType Type { get; init; }

        public bool Enabled { get; init; }

        public string Description { get; init; }

        public long? WorkspaceId { get; init; }

        public long? ProjectId { get; init; }

        public long? TaskId { get; init; }

        public IEnumerable<long> TagIds { get; init; }

        public bool Billable { get; init; }

        public bool SkipWhenTimerIsRunning { get; init; }

        public bool StartWithoutConfirmation { get; init; }

        public ImmutableDictionary<string, string> Parameters { get; }

        private static ImmutableDictionary<string, string> convertKeysToSnakeCase(ImmutableDictionary<string, string> original)
        {
            // Builds a new dictionary keyed by ToSnakeCase of each original key. If two keys
            // convert to the same text, the indexer assignment keeps whichever is enumerated later
            // instead of throwing as Add would. A null dictionary throws when enumerated.
            var builder = ImmutableDictionary.CreateBuilder<string, string>();
            foreach (var (key, value) in original)
            {
                builder[key.ToSnakeCase()] = value;
            }

            return builder.ToImmutable();
        }

        public void Deconstruct(
            out Guid Id,
            out AutotrackingRuleType Type,
            out bool Enabled,
            out string Description,
            out long? WorkspaceId,
            out long? ProjectId,
            out long? TaskId,
            out IEnumerable<long> TagIds,
            out bool Billable,
            out bool SkipWhenTimerIsRunning,
            out bool StartWithoutConfirmation,
            out ImmutableDictionary<string, string> Parameters)
        {
            Id = this.Id;
            Type = this.Type;
            Enabled = this.Enabled;
            Description = this.Description;
            WorkspaceId = this.WorkspaceId;
            ProjectId = this.ProjectId;
            TaskId = this.TaskId;
            TagIds = this.TagIds;
            Billable = this.Billable;
            SkipWhenTimerIsRunning = this.SkipWhenTimerIsRunning;
            StartWithoutConfirmation = this.StartWithoutConfirmation;
            Parameters = this.Parameters;
        }
    }
}
