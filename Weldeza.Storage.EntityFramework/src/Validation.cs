using System.Text.RegularExpressions;

namespace Weldeza.Storage.EntityFramework
{
    /// <summary>
    /// Checks on values before they are stored.
    /// </summary>
    internal static class Validation
    {
        private static readonly Regex hexColor = new("^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$", RegexOptions.Compiled);

        /// <summary>
        /// "#0B83D9" and "#abc" pass; a missing '#', other lengths or null fail.
        /// </summary>
        public static bool IsValidHexColor(string color) => color != null && hexColor.IsMatch(color);
    }
}
