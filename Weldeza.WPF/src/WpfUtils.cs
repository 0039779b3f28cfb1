using System;
using System.IO;
using System.Windows;

namespace Weldeza.WPF
{
    public static class WpfUtils
    {
        /// <summary>
        /// Opens a file compiled into the app as a WPF resource, by its path in the project, such
        /// as "Resources/Graphics/welvilor.ico".
        /// </summary>
        public static Stream GetResourceStream(string path)
            => Application.GetResourceStream(new Uri($"pack://application:,,,/{path}"))?.Stream
               ?? throw new FileNotFoundException("No such resource.", path);
    }
}
