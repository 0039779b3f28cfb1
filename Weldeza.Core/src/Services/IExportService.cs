/*
 * Exports asynchronously to a named file using the given ExportOptions.
 */
using System.Threading.Tasks;
using Weldeza.Core.Services.DataManagement;

namespace Weldeza.Core.Services
{
    public interface IExportService
    {
        Task Export(string fileName, ExportOptions options);
    }
}
