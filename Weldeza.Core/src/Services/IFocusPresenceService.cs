/*
 * Asynchronously answers whether the Focus desktop app was used.
 */
using System.Threading.Tasks;

namespace Weldeza.Core.Services
{
    public interface IFocusPresenceService
    {
        Task<bool> WasFocusDesktopAppUsed();
    }
}
