/*
 * Immutable analytics event record that holds the ExportImportFormat the import used.
 */
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record ImportCompletedEvent(ExportImportFormat Format) : IAnalyticsEvent;
}
