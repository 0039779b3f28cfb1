/*
 * Immutable record carrying one autotracking rule: its type, parameters, target project and task,
 * workspace name and start behavior flags.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.DTO;

public record AutotrackingRuleDto(
    AutotrackingRuleType Type,
    bool Enabled,
    string Description,
    string ProjectName,
    string TaskName,
    bool SkipWhenTimerIsRunning,
    bool StartWithoutConfirmation,
    ImmutableDictionary<string, string> Parameters,
    string WorkspaceName);
