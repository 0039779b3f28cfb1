using System;

namespace Weldeza.WPF.Startup
{
    /// <summary>
    /// Event data holding raw command-line arguments as a string array.
    /// </summary>
    class ArgumentsReceivedEventArgs : EventArgs
    {
        public string[] Args { get; set; }
    }
}
