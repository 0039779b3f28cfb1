/*
 * Code-behind that only loads the reminders setup card's markup.
 */
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class RemindersSetupCard : UserControl
    {
        public RemindersSetupCard()
        {
            InitializeComponent();
        }
    }
}
