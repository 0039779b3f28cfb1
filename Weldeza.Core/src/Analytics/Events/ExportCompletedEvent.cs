/*
 * Immutable analytics event record that captures the export settings: whether only unsynced time
 * entries were included, whether configuration data was included, and the format.
 */
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record ExportCompletedEvent(
        bool IncludeUnsyncedTimeEntriesOnly,
        bool IncludeConfigurationData,
        ExportImportFormat Format) : IAnalyticsEvent;
}
