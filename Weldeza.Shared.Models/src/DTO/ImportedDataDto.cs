/*
 * Holds parsed import data: time entries, local settings and auto-tracking rules.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.DTO;

public record ImportedDataDto(
    ImmutableList<ImportedTimeEntryDto> TimeEntries,
    LocalSettingsDto LocalSettings,
    ImmutableList<AutotrackingRuleDto> AutotrackingRules);
