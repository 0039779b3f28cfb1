/*
 * Window state: normal, minimized or maximized, numbered 0 to 2.
 */
namespace Weldeza.Shared.Models.Settings
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
