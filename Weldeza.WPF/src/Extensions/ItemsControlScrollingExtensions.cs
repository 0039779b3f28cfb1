/*
 * Builds reusable scroll actions for an ItemsControl and forces its items to render again. Each
 * action finds its scrolling part in the visual tree on first use and keeps it in a captured
 * variable for later calls.
 */
using System;
using System.Windows.Controls;
using System.Reactive;

namespace Weldeza.WPF.Extensions
{
    public static class ItemsControlScrollingExtensions
    {
        public static Action<Unit> ResetScrollToTop(this ItemsControl itemsControl)
        {
            // Captured by the returned action, so the lookup is cached per action; while no
            // ScrollViewer is found, for example before the template is applied, each call looks
            // again and does nothing.
            ScrollViewer scrollViewer = null;

            return _ =>
            {
                scrollViewer ??= itemsControl.FindChild<ScrollViewer>();
                if (scrollViewer == null) return;

                scrollViewer.ScrollToTop();
            };
        }

        public static Action<int> BringIndexIntoView(this ItemsControl itemsControl)
        {
            VirtualizingStackPanel stackPanel = null;

            return index =>
            {
                stackPanel ??= itemsControl.FindChild<VirtualizingStackPanel>();
                if (stackPanel == null) return;

                // Indexes past the last item are ignored instead of passed to the panel.
                if (index >= itemsControl.Items.Count)
                    return;

                stackPanel.BringIndexIntoViewPublic(index);
            };
        }

        public static void ReRender(this ItemsControl itemsControl)
        {
            var source = itemsControl.ItemsSource;
            // Clearing and restoring the same source makes the control drop and regenerate its
            // item containers.
            itemsControl.ItemsSource = null;
            itemsControl.ItemsSource = source;
        }
    }
}
