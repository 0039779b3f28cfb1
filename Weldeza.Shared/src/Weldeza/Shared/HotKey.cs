using System;
using System.Linq;

namespace Weldeza.Shared
{
    /// <summary>
    /// A key with its modifiers, written as "Control+Shift+K"; None (no key) is written "None".
    /// </summary>
    public readonly record struct HotKey(KeyboardKey Key, KeyModifier Modifiers)
    {
        public static HotKey None => default;

        private static readonly KeyModifier[] modifierOrder =
            { KeyModifier.Control, KeyModifier.Alt, KeyModifier.Shift, KeyModifier.Windows };

        /// <summary>
        /// Reads what ToString writes; null or empty text gives None. An unknown key or modifier
        /// name throws.
        /// </summary>
        public static HotKey Parse(string value, bool ignoreCase)
        {
            if (string.IsNullOrWhiteSpace(value))
                return None;

            var parts = value.Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var key = Enum.Parse<KeyboardKey>(parts[^1], ignoreCase);
            var modifiers = parts[..^1]
                .Aggregate(KeyModifier.None, (all, part) => all | Enum.Parse<KeyModifier>(part, ignoreCase));
            return key == KeyboardKey.None ? None : new HotKey(key, modifiers);
        }

        public override string ToString()
        {
            if (Key == KeyboardKey.None)
                return nameof(None);

            var modifiers = Modifiers;
            var names = modifierOrder.Where(m => modifiers.HasFlag(m)).Select(m => m.ToString());
            return string.Join("+", names.Append(Key.ToString()));
        }
    }
}
