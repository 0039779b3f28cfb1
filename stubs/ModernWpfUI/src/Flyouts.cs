// Stand-in for ModernWpfUI's flyouts (package not served here): Flyout shows its content in a
// light-dismiss popup, MenuFlyout its items in a context menu.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace ModernWpf.Controls.Primitives
{
    public abstract class FlyoutBase : DependencyObject
    {
        public static readonly DependencyProperty AttachedFlyoutProperty =
            DependencyProperty.RegisterAttached("AttachedFlyout", typeof(FlyoutBase), typeof(FlyoutBase));

        public static FlyoutBase GetAttachedFlyout(FrameworkElement element) => (FlyoutBase)element.GetValue(AttachedFlyoutProperty);

        public static void SetAttachedFlyout(FrameworkElement element, FlyoutBase value) => element.SetValue(AttachedFlyoutProperty, value);

        public event System.EventHandler<object> Closed;

        public void ShowAt(FrameworkElement placementTarget) => Open(placementTarget, PlacementMode.Bottom);

        private protected void OnClosed() => Closed?.Invoke(this, null);

        public void Hide() => Close();

        private protected abstract void Open(FrameworkElement placementTarget, PlacementMode placement);

        private protected abstract void Close();
    }

    /// <summary>
    /// A Flyout set here opens below the button whenever the button is clicked.
    /// </summary>
    public static class FlyoutService
    {
        public static readonly DependencyProperty FlyoutProperty =
            DependencyProperty.RegisterAttached("Flyout", typeof(FlyoutBase), typeof(FlyoutService),
                new PropertyMetadata(null, (d, e) =>
                {
                    if (d is ButtonBase button && e.OldValue is null)
                        button.Click += (_, _) => GetFlyout(button)?.ShowAt(button);
                }));

        public static FlyoutBase GetFlyout(DependencyObject element) => (FlyoutBase)element.GetValue(FlyoutProperty);

        public static void SetFlyout(DependencyObject element, FlyoutBase value) => element.SetValue(FlyoutProperty, value);
    }

    public static class ControlHelper
    {
        /// <summary>
        /// The value is only stored; nothing here shows it, while the package's control styles
        /// display it as placeholder text.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(ControlHelper));

        public static string GetPlaceholderText(Control control) => (string)control.GetValue(PlaceholderTextProperty);

        public static void SetPlaceholderText(Control control, string value) => control.SetValue(PlaceholderTextProperty, value);
    }
}

namespace ModernWpf.Controls
{
    using ModernWpf.Controls.Primitives;

    [ContentProperty(nameof(Content))]
    public class Flyout : FlyoutBase
    {
        private readonly ContentPresenter presenter = new();
        private readonly Popup popup = new() { StaysOpen = false };

        public Flyout()
        {
            popup.Closed += (_, _) => OnClosed();
            popup.Child = new Border
            {
                Child = presenter,
                Padding = new Thickness(12),
                BorderThickness = new Thickness(1),
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush
            };
        }

        public object Content
        {
            get => presenter.Content;
            set => presenter.Content = value;
        }

        private protected override void Open(FrameworkElement placementTarget, PlacementMode placement)
        {
            popup.PlacementTarget = placementTarget;
            popup.Placement = placement;
            popup.IsOpen = true;
        }

        private protected override void Close() => popup.IsOpen = false;
    }

    [ContentProperty(nameof(Items))]
    public class MenuFlyout : FlyoutBase
    {
        private readonly ContextMenu menu = new();

        public MenuFlyout() => menu.Closed += (_, _) => OnClosed();

        public ItemCollection Items => menu.Items;

        /// <summary>
        /// Non-public like the package's own overload, which callers reach through reflection.
        /// </summary>
        internal void Show(FrameworkElement placementTarget, PlacementMode placementMode) => Open(placementTarget, placementMode);

        private protected override void Open(FrameworkElement placementTarget, PlacementMode placement)
        {
            menu.PlacementTarget = placementTarget;
            menu.Placement = placement;
            menu.IsOpen = true;
        }

        private protected override void Close() => menu.IsOpen = false;
    }
}
