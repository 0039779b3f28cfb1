/*
 * Imports a file into the workspace with the given local id, yielding Unit or an ImportFailure.
 */
using Weldeza.Shared;
using System.Reactive;
using System.Threading.Tasks;

namespace Weldeza.Core.Services
{
    public interface IImportService
    {
        Task<Result<Unit, ImportFailure>> Import(string fileName, long workspaceLocalId);
    }
}
