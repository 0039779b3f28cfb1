/*
 * Turns a double pixel value into a fixed-pixel GridLength for one-way bindings; converting back
 * throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Weldeza.WPF.Views.Converters;

public class PixelsToGridLengthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value must be a boxed double. An int or null makes the unboxing cast throw.
        return new GridLength((double)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
