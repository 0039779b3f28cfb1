/*
 * Code-behind for a placeholder control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Views
{
    public partial class NoRecentEntriesView : UserControl
    {
        public NoRecentEntriesView()
            => InitializeComponent();
    }
}
