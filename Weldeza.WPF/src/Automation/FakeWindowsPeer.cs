using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace Weldeza.WPF.Automation
{
    /// <summary>
    /// Prevents wpftmp application windows with auto-generated names from appearing on the children list
    /// of the desktop root AutomationElement.
    /// </summary>
    internal sealed class FakeWindowsPeer : WindowAutomationPeer
    {
        public FakeWindowsPeer(Window window)
            : base(window)
        {
        }

        /// <summary>
        /// Returning null exposes no children of this window to automation clients.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
            => null;
    }
}
