/*
 * Code-behind that only loads the XAML layout of this card.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class IdleDetectionSetupCard : UserControl
    {
        public IdleDetectionSetupCard()
        {
            InitializeComponent();
        }
    }
}
