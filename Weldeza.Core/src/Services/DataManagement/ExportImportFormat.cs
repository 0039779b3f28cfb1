/*
 * File formats selectable for export and import: CSV or JSON.
 */
namespace Weldeza.Core.Services.DataManagement
{
    public enum ExportImportFormat
    {
        Csv,
        Json
    }
}
