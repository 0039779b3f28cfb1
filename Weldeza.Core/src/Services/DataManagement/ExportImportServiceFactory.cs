/*
 * Builds a fresh export or import service for a chosen file format, handing each one only the
 * dependencies it needs from the set this factory holds. Nothing is cached, so every call returns
 * a new instance.
 */
using System;
using System.IO.Abstractions;
using Weldeza.Core.Interactors;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Services.DataManagement
{
    public class ExportImportServiceFactory : IExportImportServiceFactory
    {
        private readonly ILocalSettings localSettings;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IWorkspacesInteractorFactory workspacesInteractorFactory;
        private readonly IPreferencesInteractorFactory preferencesInteractorFactory;
        private readonly IFileSystem fileSystem;
        private readonly IAutotrackingService autotrackingService;

        public ExportImportServiceFactory(
            ILocalSettings localSettings,
            IDatabaseQueryFactory databaseQueryFactory,
            IWorkspacesInteractorFactory workspacesInteractorFactory,
            IPreferencesInteractorFactory preferencesInteractorFactory,
            IFileSystem fileSystem,
            IAutotrackingService autotrackingService)
        {
            this.localSettings = localSettings;
            this.databaseQueryFactory = databaseQueryFactory;
            this.workspacesInteractorFactory = workspacesInteractorFactory;
            this.preferencesInteractorFactory = preferencesInteractorFactory;
            this.fileSystem = fileSystem;
            this.autotrackingService = autotrackingService;
        }

        public IExportService GetExportService(ExportImportFormat format)
        {
            switch (format)
            {
                case ExportImportFormat.Csv:
                    // The CSV exporter needs only the database and the file system, and it writes
                    // no configuration data.
                    return new CsvExportService(databaseQueryFactory, fileSystem);
                case ExportImportFormat.Json:
                    // The JSON exporter also receives local settings, from which it reads the
                    // proxy value.
                    return new JsonExportService(localSettings, databaseQueryFactory, fileSystem);
                default:
                    // Any format without a case here, including an undefined enum value, throws.
                    throw new NotSupportedException();
            }
        }

        public IImportService GetImportService(ExportImportFormat format)
        {
            switch (format)
            {
                case ExportImportFormat.Csv:
                    // The CSV importer uses the workspaces interactor factory to check whether the
                    // target workspace may contain tasks.
                    return new CsvImportService(databaseQueryFactory, workspacesInteractorFactory, fileSystem);
                case ExportImportFormat.Json:
                    return new JsonImportService(localSettings, databaseQueryFactory, workspacesInteractorFactory, preferencesInteractorFactory, fileSystem, autotrackingService);
                default:
                    // As with exporters, unhandled formats throw.
                    throw new NotSupportedException();
            }
        }
    }
}
