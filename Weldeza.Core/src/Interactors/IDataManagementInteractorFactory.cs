/*
 * Export to or import from a named file, each yielding a Result of Unit or a typed failure; import
 * targets the workspace given by workspaceLocalId.
 */
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared;

namespace Weldeza.Core.Interactors;

public interface IDataManagementInteractorFactory
{
    IInteractor<Task<Result<Unit, ExportFailure>>> Export(string exportFileName, ExportOptions options);
    IInteractor<Task<Result<Unit, ImportFailure>>> Import(string importFileName, long workspaceLocalId);
}
