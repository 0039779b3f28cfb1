/*
 * Checks whether a focus app is installed and tries to open it.
 */
namespace Weldeza.Core.Desktop.UI.Services.Win32
{
    public interface IFocusAppService
    {
        bool IsAppInstalled();
        bool TryOpenApp();
    }
}
