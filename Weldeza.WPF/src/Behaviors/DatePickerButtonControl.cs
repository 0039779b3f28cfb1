/*
 * Lists the date picker's three buttons: previous, next and today.
 */
namespace Weldeza.WPF.Behaviors
{
    public enum DatePickerButtonControl
    {
        Previous,
        Next,
        Today
    }
}
