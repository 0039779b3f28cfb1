using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Records the key combination pressed while the box has focus. Backspace or Delete alone
    /// clears it; a modifier alone is not a hotkey yet.
    /// </summary>
    public partial class HotKeyBox : UserControl
    {
        public static readonly DependencyProperty HotKeyProperty =
            DependencyProperty.Register(nameof(HotKey), typeof(HotKey), typeof(HotKeyBox),
                new FrameworkPropertyMetadata(HotKey.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((HotKeyBox)d).showHotKey((HotKey)e.NewValue)));

        public HotKey HotKey
        {
            get => (HotKey)GetValue(HotKeyProperty);
            set => SetValue(HotKeyProperty, value);
        }

        public HotKeyBox()
        {
            InitializeComponent();
            HotKeyTextBox.PreviewKeyDown += onPreviewKeyDown;
        }

        private void onPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Tab)
                return;

            e.Handled = true;
            if (Keyboard.Modifiers == ModifierKeys.None && (key == Key.Back || key == Key.Delete || key == Key.Escape))
            {
                HotKey = HotKey.None;
                return;
            }

            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
                or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
                return;

            HotKey = new HotKey(key.ToKeyboardKey(), Keyboard.Modifiers.ToKeyModifier());
        }

        private void showHotKey(HotKey hotKey)
            => HotKeyTextBox.Text = hotKey == HotKey.None ? "" : hotKey.ToString().Replace("+", " + ");
    }
}
