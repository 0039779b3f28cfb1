/*
 * Immutable record bundling an optional rule, keyword and source time entry, each defaulting to
 * null.
 */
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.ViewModels;

public record AutotrackingRuleEditorViewModelInput(
    IAutotrackingRuleViewModel? Rule = null,
    string? Keyword = null,
    TimeEntry? SourceTimeEntry = null);
