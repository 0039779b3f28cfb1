// Stand-in for the PInvoke.User32 package (and the POINT struct of PInvoke.Windows.Core), not
// served here: real calls into user32.dll.
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public struct POINT
    {
        public int x;
        public int y;
    }

    public static class User32
    {
        public struct LASTINPUTINFO
        {
            public int cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetLastInputInfo(out LASTINPUTINFO plii);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Throws a Win32Exception when the cursor position cannot be read.
        /// </summary>
        public static POINT GetCursorPos()
            => GetCursorPos(out POINT point) ? point : throw new Win32Exception(Marshal.GetLastWin32Error());
    }
}
