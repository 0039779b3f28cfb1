/*
 * Converts between WPF key and modifier types and the app's own keyboard enums, maps key presses
 * to drop-down commands, and marks key events handled.
 */
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Shared;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Weldeza.WPF.Extensions
{
    internal static class KeyboardExtensions
    {
        /// <summary>
        /// These conversions cast by underlying numeric value, with no check that the value exists
        /// in the target enum.
        /// </summary>
        public static KeyboardKey ToKeyboardKey(this Key key)
            => (KeyboardKey)key;

        public static KeyModifier ToKeyModifier(this ModifierKeys modifiers)
            => (KeyModifier)modifiers;

        public static Key ToKey(this KeyboardKey keyboardKey)
            => (Key)keyboardKey;

        public static DropDownKeyboardOperation ToDropDownKeyboardOperation(this Key key)
        {
            // Either Ctrl key counts.
            var vIsPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            // The guarded Enter arm must stay above plain Enter: Ctrl+Enter gives ControlSelect,
            // Enter alone gives Select, and unlisted keys give None.
            return key switch
            {
                Key.Up => DropDownKeyboardOperation.Up,
                Key.Down => DropDownKeyboardOperation.Down,
                Key.Left => DropDownKeyboardOperation.Left,
                Key.Right => DropDownKeyboardOperation.Right,
                Key.Escape => DropDownKeyboardOperation.Close,
                Key.Enter when vIsPressed => DropDownKeyboardOperation.ControlSelect,
                Key.Enter => DropDownKeyboardOperation.Select,
                _ => DropDownKeyboardOperation.None
            };
        }

        /// <summary>
        /// Overwrites Handled in both directions: a key outside the set sets it to false even if an
        /// earlier handler had set it to true.
        /// </summary>
        public static void HandleForKeys(this KeyEventArgs args, HashSet<Key> keys)
            => args.Handled = keys.Contains(args.Key);
    }
}
