/*
 * Code-behind that only loads the tooltip's XAML layout.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class DragToCreateTooltip : UserControl
    {
        public DragToCreateTooltip()
        {
            InitializeComponent();
        }
    }
}
