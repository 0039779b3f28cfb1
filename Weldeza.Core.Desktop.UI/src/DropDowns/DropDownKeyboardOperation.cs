/*
 * Keyboard actions a drop-down reacts to, with None meaning no action.
 */
namespace Weldeza.Core.Desktop.UI.DropDowns
{
    public enum DropDownKeyboardOperation
    {
        None,
        Up,
        Down,
        Left,
        Right,
        Close,
        Select,
        ControlSelect
    }
}
