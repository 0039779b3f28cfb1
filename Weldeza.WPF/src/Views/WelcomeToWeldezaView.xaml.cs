/*
 * Code-behind that only loads the view's XAML layout.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Views;

public partial class WelcomeToWeldezaView : UserControl
{
    public WelcomeToWeldezaView()
    {
        InitializeComponent();
    }
}
