/*
 * Window message identifiers for hotkeys, client and non-client mouse presses, and system
 * commands.
 */
namespace Weldeza.WPF.Services
{
    internal enum WindowMessageType : int
    {
        Hotkey = 0x0312,
        LeftMouseButtonDown = 0x201,
        RightMouseButtonDown = 0x204,
        NonClientAreaLeftMouseButtonDown = 0xa1,
        NonClientAreaRightMouseButtonDown = 0xa4,
        SystemCommand = 0x0112
    }
}
