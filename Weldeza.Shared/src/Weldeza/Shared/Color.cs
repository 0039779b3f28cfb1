using System;
using System.Globalization;

namespace Weldeza.Shared
{
    /// <summary>
    /// An RGB color, read from and written as "#rrggbb".
    /// </summary>
    public readonly record struct Color(byte R, byte G, byte B)
    {
        /// <summary>
        /// Share of white mixed into a color shown on the dark theme, so dark project colors stay
        /// readable there.
        /// </summary>
        private const double darkThemeLightening = 0.3;

        /// <summary>
        /// Takes "#rrggbb" or "#rgb"; anything else throws a FormatException.
        /// </summary>
        public static Color Parse(string hex)
        {
            var digits = hex?.TrimStart('#') ?? string.Empty;
            if (digits.Length == 3)
                digits = string.Concat(digits[0], digits[0], digits[1], digits[1], digits[2], digits[2]);
            if (digits.Length != 6 || !int.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
                throw new FormatException($"'{hex}' is not a hex color.");

            return new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }

        /// <summary>
        /// On the dark theme the color is lightened toward white; on the light theme it is kept.
        /// </summary>
        public static Color ParseAndAdjustToUserTheme(string hex, bool isDark)
        {
            var color = Parse(hex);
            return isDark ? color.MixWithWhite(darkThemeLightening) : color;
        }

        public string ToHexString() => $"#{R:x2}{G:x2}{B:x2}";

        private Color MixWithWhite(double share)
        {
            byte mix(byte channel) => (byte)Math.Round(channel + (255 - channel) * share);
            return new Color(mix(R), mix(G), mix(B));
        }
    }
}
