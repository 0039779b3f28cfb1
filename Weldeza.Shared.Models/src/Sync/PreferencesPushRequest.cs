/*
 * Payload for pushing preferences, an optional default project and task, and autotracking rules
 * with their targets, tags and parameters.
 */
using System;
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.Sync;

public record PreferencesPushRequest(
    Preferences Preferences = default,
    Project DefaultProject = default,
    Task DefaultTask = default,
    ImmutableList<AutotrackingRulePushRequest> AutotrackingRules = default)
{
    /// <summary>
    /// A request counts as empty whenever Preferences is null, whatever the other members hold.
    /// </summary>
    public bool IsEmpty => Preferences == null;
}

public record AutotrackingRulePushRequest(
    Guid Id,
    AutotrackingRuleType Type,
    bool Enabled,
    string Description,
    Workspace Workspace,
    Project Project,
    Task Task,
    ImmutableList<Tag> Tags,
    bool Billable,
    bool SkipWhenTimerIsRunning,
    bool StartWithoutConfirmation,
    ImmutableDictionary<string, string> Parameters);
