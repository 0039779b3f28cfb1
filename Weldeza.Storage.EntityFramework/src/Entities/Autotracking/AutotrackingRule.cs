/*
 * Entity Framework model for an autotracking rule. It holds a numeric key, a Guid, a rule type and
 * an enabled flag, and the time entry values the rule fills in: description, billable flag,
 * optional project, workspace and task, and tags. Its named parameters are kept as separate rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Weldeza.Shared;

namespace Weldeza.Storage.EntityFramework.Entities.Autotracking
{
    internal class AutotrackingRule
    {
        [Key]
        public long Id { get; set; }
        public Guid UniqueId { get; set; }
        public AutotrackingRuleType Type { get; set; }
        public bool Enabled { get; set; }
        public string Description { get; set; }
        public bool IsBillable { get; set; }
        public long? ProjectId { get; set; }
        public Project Project { get; set; }
        public long? WorkspaceId { get; set; }
        public Workspace Workspace { get; set; }
        public long? TaskId { get; set; }
        public Task Task { get; set; }
        public bool SkipWhenTimerIsRunning { get; set; }
        public bool StartWithoutConfirmation { get; set; }
        /// <summary>
        /// Tags starts as an empty list. Parameters has no initializer and stays null until it is
        /// assigned or loaded.
        /// </summary>
        public List<Tag> Tags { get; set; } = [];
        public List<AutotrackingRuleParameter> Parameters { get; set; }
    }
}
