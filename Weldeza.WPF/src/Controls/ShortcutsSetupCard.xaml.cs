/*
 * Code-behind that only loads the shortcuts setup card's markup.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class ShortcutsSetupCard : UserControl
    {
        public ShortcutsSetupCard()
        {
            InitializeComponent();
        }
    }
}
