/*
 * Kinds of foreground window info error: window handle, process id or file name.
 */
namespace Weldeza.Core.Services
{
    public enum ForegroundWindowInfoError
    {
        WindowHandle,
        ProcessId,
        Filename
    }
}
