/*
 * Exports local data to the given file using the service that matches the format in the options.
 * It reports the outcome to analytics and returns a Result instead of throwing. On success it
 * returns Unit; every exception becomes ExportFailure.UnknownError.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using ExportFailure = Weldeza.Shared.ExportFailure;


namespace Weldeza.Core.Interactors.DataManagement;

public sealed class ExportInteractor : InteractorBase<Task<Result<Unit, ExportFailure>>>
{
    private readonly IExportImportServiceFactory exportImportServiceFactory;
    private readonly IAnalyticsService analyticsService;
    private readonly string exportFileName;
    private readonly ExportOptions options;


    public ExportInteractor(ILog log, IExportImportServiceFactory exportImportServiceFactory, IAnalyticsService analyticsService, string exportFileName, ExportOptions options) : base(log)
    {
        this.exportImportServiceFactory = exportImportServiceFactory;
        this.analyticsService = analyticsService;
        this.exportFileName = exportFileName;
        this.options = options;
    }

    protected override async Task<Result<Unit, ExportFailure>> ExecuteInteractor()
    {
        try
        {
            var exportService = exportImportServiceFactory.GetExportService(options.ExportImportFormat);
            await exportService.Export(exportFileName, options);

            // The completed event records which options were used (unsynced-only, configuration
            // data, format). This lets exports be compared by the choices made.
            analyticsService.Track(new ExportCompletedEvent(
                options.IncludeUnsyncedTimeEntriesOnly,
                options.IncludeConfigurationData,
                options.ExportImportFormat));

            // Unit.Default is converted to a success Result through the return type.
            return Unit.Default;
        }
        catch (Exception ex)
        {
            // The exception itself is tracked first, followed by a separate failure event. The
            // error is not rethrown, so callers see only UnknownError.
            analyticsService.Track(ex);
            analyticsService.Track(new ExportFailedEvent(ExportFailure.UnknownError));
            return ExportFailure.UnknownError;
        }
    }
}
