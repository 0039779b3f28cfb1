using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace Weldeza.WPF.Automation
{
    /// <summary>
    /// Workaround for the Framework automation peers for TabControl which does not expose its
    /// content controls as children, thus invisible to AutomationElements that we use in integration tests.
    /// </summary>
    internal sealed class ExtendedTabControlAutomationPeer : TabControlAutomationPeer
    {
        public ExtendedTabControlAutomationPeer(TabControl owner) : base(owner)
        {
        }

        /// <summary>
        /// The base result may be null. Content peers found in the visual tree are appended after
        /// the base children.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
            => (base.GetChildrenCore() ?? new List<AutomationPeer>()).Concat(getChildPeers(Owner)).ToList();

        /// <summary>
        /// The search descends only through elements without a peer. The first element with a peer
        /// on each branch is returned, not its descendants.
        /// </summary>
        private List<AutomationPeer> getChildPeers(UIElement element)
        {
            var peers = new List<AutomationPeer>();
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                if (!(VisualTreeHelper.GetChild(element, i) is UIElement uiElement))
                    continue;

                var peer = UIElementAutomationPeer.CreatePeerForElement(uiElement);

                if (peer != null)
                    peers.Add(peer);
                else
                    peers.AddRange(getChildPeers(uiElement));
            }

            return peers;
        }
    }
}
