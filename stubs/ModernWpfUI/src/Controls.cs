// Stand-in for ModernWpfUI's ToggleSwitch, HyperlinkButton and FontIconFallback (package not served
// here), as plain WPF controls.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    /// <summary>
    /// An on/off switch shown as a check box with its Header beside it; Toggled follows IsOn.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((ToggleSwitch)d).onIsOnChanged((bool)e.NewValue)));

        public event RoutedEventHandler Toggled;

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public object Header
        {
            get => Content;
            set => Content = value;
        }

        protected override void OnToggle() => IsOn = !IsOn;

        private void onIsOnChanged(bool isOn)
        {
            IsChecked = isOn;
            Toggled?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class HyperlinkButton : Button
    {
    }

    public class FontIconFallback : Control
    {
    }
}
