/*
 * Hands out an export or import service for a chosen ExportImportFormat.
 */
using Weldeza.Core.Services.DataManagement;

namespace Weldeza.Core.Services
{
    public interface IExportImportServiceFactory
    {
        IExportService GetExportService(ExportImportFormat format);
        IImportService GetImportService(ExportImportFormat format);
    }
}
