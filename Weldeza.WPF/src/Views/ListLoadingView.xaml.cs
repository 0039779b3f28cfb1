/*
 * Initialises a user control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Views
{
    public partial class ListLoadingView : UserControl
    {
        public ListLoadingView()
        {
            InitializeComponent();
        }
    }
}
