/*
 * User control that shows a validation message, exposed through the bindable ErrorText property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls;

public partial class ValidationErrorControl : UserControl
{
    /// <summary>
    /// Registered as a dependency property so ErrorText can be a binding target; the default value
    /// is null.
    /// </summary>
    public static readonly DependencyProperty ErrorTextProperty
        = DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(ValidationErrorControl));

    public ValidationErrorControl()
    {
        InitializeComponent();
    }

    public string ErrorText
    {
        get => (string)GetValue(ErrorTextProperty);
        set => SetValue(ErrorTextProperty, value);
    }
}
