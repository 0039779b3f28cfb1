namespace Weldeza.WPF.Services
{
    /// <summary>
    /// When pressing system command keys in combination with Alt modifier, the Alt is lost and not passed down
    /// to the application.
    ///
    /// https://stackoverflow.com/questions/16433292/c-sharp-getting-lost-wm-syskeyup-keystate-when-alt-also-pressed
    /// </summary>
    internal static class SystemCommandType
    {
        /// <summary>
        /// The Win32 SC_CLOSE value, carried in the parameter of a SystemCommand message.
        /// </summary>
        internal const int Close = 0x0000F060;
    }
}
