/*
 * Code-behind that only loads this setup card's XAML layout.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class MinitimerSetupCard : UserControl
    {
        public MinitimerSetupCard()
        {
            InitializeComponent();
        }
    }
}
