/*
 * Carries the export choices; configuration data is requested only for non-CSV formats, whatever
 * flag is passed in.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Services.DataManagement
{
    public record ExportOptions(
        long WorkspaceId,
        bool IncludeUnsyncedTimeEntriesOnly,
        bool IncludeConfigurationData,
        DateRange DateRange,
        ExportImportFormat ExportImportFormat)
    {
        public bool IncludeConfigurationData { get; } =
            IncludeConfigurationData && ExportImportFormat != ExportImportFormat.Csv;
    }
}
