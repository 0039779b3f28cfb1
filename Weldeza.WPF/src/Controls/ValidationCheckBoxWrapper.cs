/*
 * User control whose layout lives in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls;

public partial class ValidationCheckBoxWrapper : UserControl
{
    public ValidationCheckBoxWrapper()
    {
        InitializeComponent();
    }
}
