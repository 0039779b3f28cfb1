/*
 * Looks up the icon image for a file name, returning null for a null or empty name without
 * querying IconManager.
 */
using System.Windows.Media;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Extensions
{
    public static class FileNameToIconConversion
    {
        public static ImageSource GetIconFromFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) ? IconManager.FindIconForFilename(fileName, true) : null;
        }
    }
}
