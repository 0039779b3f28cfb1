/*
 * Code-behind for a setup item view that only loads its markup.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class SetupItemView : UserControl
    {
        public SetupItemView()
        {
            InitializeComponent();
        }
    }

}
