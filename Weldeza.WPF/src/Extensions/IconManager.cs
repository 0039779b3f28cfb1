using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Weldeza.WPF.Extensions
{
    /// <summary>
    /// The icon Windows shows for a file, for files that exist; null for others.
    /// </summary>
    public static class IconManager
    {
        public static ImageSource FindIconForFilename(string fileName, bool large)
        {
            if (!File.Exists(fileName))
                return null;

            using var icon = Icon.ExtractAssociatedIcon(fileName);
            if (icon == null)
                return null;

            var size = large ? 32 : 16;
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
        }
    }
}
