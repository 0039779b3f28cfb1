/*
 * Registers an attached string property, FormattedDate, with the standard static get and set
 * accessors, so XAML can hold formatted date text on any element; there is no default value or
 * change callback.
 */
using System.Windows;

namespace Weldeza.WPF.Behaviors
{
    class DatePickerHelper
    {
        public static readonly DependencyProperty FormattedDateProperty =
            DependencyProperty.RegisterAttached("FormattedDate", typeof(string), typeof(DatePickerHelper));
        public static string GetFormattedDate(DependencyObject target)
            => (string)target.GetValue(FormattedDateProperty);

        public static void SetFormattedDate(DependencyObject target, string value)
        {
            target.SetValue(FormattedDateProperty, value);
        }
    }
}
