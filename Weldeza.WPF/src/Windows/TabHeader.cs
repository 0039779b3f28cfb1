/*
 * Holds the icon, title and extra text of a tab header as dependency properties, so XAML can bind
 * or style them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Windows;

public class TabHeader : DependencyObject
{
    /// <summary>
    /// None of these registrations supplies metadata, so each value defaults to null and its
    /// changes set no layout or render flags.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(Canvas), typeof(TabHeader));

    public static readonly DependencyProperty TitleTextProperty =
        DependencyProperty.Register(nameof(TitleText), typeof(string), typeof(TabHeader));

    public static readonly DependencyProperty AdditionalTextProperty =
        DependencyProperty.Register(nameof(AdditionalText), typeof(string), typeof(TabHeader));
        
    public Canvas Icon
    {
        get => (Canvas)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string TitleText
    {
        get => (string)GetValue(TitleTextProperty);
        set => SetValue(TitleTextProperty, value);
    }

    public string AdditionalText
    { 
        get => (string)GetValue(AdditionalTextProperty);
        set => SetValue(AdditionalTextProperty, value);
    }
}
