/*
 * Translates a pressed key into the drop-down action it triggers, with unmapped keys giving None.
 */
using System.Windows.Input;
using Weldeza.Core.Desktop.UI.DropDowns;

namespace Weldeza.WPF.Extensions
{
    public static class DropDownUtils
    {
        public static DropDownKeyboardOperation GetOperationFromKey(Key key)
        {
            switch (key)
            {
                case Key.Left:
                    return DropDownKeyboardOperation.Left;
                case Key.Right:
                    return DropDownKeyboardOperation.Right;
                case Key.Up:
                    return DropDownKeyboardOperation.Up;
                case Key.Down:
                    return DropDownKeyboardOperation.Down;
                // Escape and Tab both close the drop-down.
                case Key.Escape:
                case Key.Tab:
                    return DropDownKeyboardOperation.Close;
                case Key.Enter:
                    return DropDownKeyboardOperation.Select;
                // Any other key, including letters, maps to None.
                default:
                    return DropDownKeyboardOperation.None;
            }
        }
    }
}
