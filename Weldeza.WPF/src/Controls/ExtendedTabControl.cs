/*
 * A TabControl that overrides automation peer creation only to return the base peer, with
 * attributes suppressing two ReactiveUI analyzer rules on that inherited method.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public class ExtendedTabControl : TabControl
    {
        [SuppressMessage("General", "ReactiveUI0011:Method should be a Rx subscribe call", Justification = "Inherited from base")]
        [SuppressMessage("General", "ReactiveUI0016:Method should be Rx exception aware", Justification = "Inherited from base")]
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return base.OnCreateAutomationPeer();
        }
    }
}
