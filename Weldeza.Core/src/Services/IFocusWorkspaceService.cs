/*
 * Asynchronously reports a nullable bool for whether a focus workspace exists.
 */
using System.Threading.Tasks;

namespace Weldeza.Core.Services
{
    public interface IFocusWorkspaceService
    {
        Task<bool?> HasFocusWorkspace();
    }
}
