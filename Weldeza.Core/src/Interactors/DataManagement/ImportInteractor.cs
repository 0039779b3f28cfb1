/*
 * Imports a CSV or JSON file into the local workspace whose id is given. It picks the import
 * service from the file extension and reports the outcome to analytics. After a successful import
 * it forces a full sync. Failures are returned as a Result: a failure from the service is passed
 * through unchanged, while any exception becomes IncompatibleFileFormat.
 */
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;
using ImportFailure = Weldeza.Shared.ImportFailure;

namespace Weldeza.Core.Interactors.DataManagement;

public sealed class ImportInteractor : InteractorBase<Task<Result<Unit, ImportFailure>>>
{
    private readonly string importFileName;
    private readonly long localWorkspaceId;

    private readonly IExportImportServiceFactory exportImportServiceFactory;
    private readonly IAnalyticsService analyticsService;
    private readonly ISyncManager syncManager;

    public ImportInteractor(ILog log, IExportImportServiceFactory exportImportServiceFactory, IAnalyticsService analyticsService, ISyncManager syncManager, string importFileName, long localWorkspaceId)
        : base(log)
    {
        this.exportImportServiceFactory = exportImportServiceFactory;
        this.analyticsService = analyticsService;
        this.syncManager = syncManager;
        this.importFileName = importFileName;
        this.localWorkspaceId = localWorkspaceId;
    }

    protected override async Task<Result<Unit, ImportFailure>> ExecuteInteractor()
    {
        try
        {
            var importFormat = getImportFormat(importFileName);
            var importService = exportImportServiceFactory.GetImportService(importFormat);
            var result = await importService.Import(importFileName, localWorkspaceId);

            // A failure reported by the service returns early. In that case no sync is forced and
            // no completed event is tracked.
            if (result.IsFailure)
            {
                analyticsService.Track(new ImportFailedEvent(result.Error));
                return result;
            }

            // A full sync is requested only after the import succeeded, with DataChange as the
            // origin.
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            analyticsService.Track(new ImportCompletedEvent(importFormat));
            return result;
        }
        catch (Exception ex)
        {
            analyticsService.Track(ex);
            analyticsService.Track(new ImportFailedEvent(ImportFailure.IncompatibleFileFormat));
            // This also catches the NotSupportedException from getImportFormat. An unknown
            // extension is therefore reported as IncompatibleFileFormat.
            return ImportFailure.IncompatibleFileFormat;
        }
    }

    private static ExportImportFormat getImportFormat(string fileName)
    {
        // The extension is compared case-insensitively without its dot. For example, "backup.JSON"
        // gives "json" and maps to Json. "notes.txt" gives "txt", and a name with no extension
        // gives an empty string; both reach the throwing arm.
        var extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();

        return extension switch
        {
            "csv" => ExportImportFormat.Csv,
            "json" => ExportImportFormat.Json,
            _ => throw new NotSupportedException($"Unknown import file extension: {extension}")
        };
    }
}
