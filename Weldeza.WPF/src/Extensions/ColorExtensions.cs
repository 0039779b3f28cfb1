using System.Windows.Media;
using Weldeza.Core.Desktop.UI;
using WeldezaColor = Weldeza.Shared.Color;

namespace Weldeza.WPF.Extensions
{
    /// <summary>
    /// Project and calendar colors as the current theme shows them, and as WPF brushes.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// A "#rrggbb" color, lightened on the dark theme so it stays readable.
        /// </summary>
        public static WeldezaColor ToAdjustedColor(this string hex)
            => WeldezaColor.ParseAndAdjustToUserTheme(hex, Themes.CurrentTheme == Themes.Mode.Dark);

        /// <summary>
        /// The color of text in a project's color, adjusted to the theme like the color itself.
        /// </summary>
        public static WeldezaColor ToAdjustedLabel(this string hex)
            => hex.ToAdjustedColor();

        public static SolidColorBrush ToBrush(this WeldezaColor color, double opacity = 1)
        {
            var brush = new SolidColorBrush(Color.FromArgb((byte)(opacity * 255), color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        public static WeldezaColor ToWeldezaColor(this Color color)
            => new(color.R, color.G, color.B);
    }
}
