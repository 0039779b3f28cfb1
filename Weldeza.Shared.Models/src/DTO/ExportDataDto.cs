/*
 * Bundles exported time entries, local settings and auto-tracking rules into one record.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.DTO
{
    public record ExportDataDto(
        ImmutableList<ExportTimeEntryDto> TimeEntries,
        LocalSettingsDto LocalSettings,
        ImmutableList<AutotrackingRuleDto> AutotrackingRules);
}
