using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// A button that shows it is busy while IsInProgress is set: it takes no clicks and shows the
    /// wait cursor until the work ends.
    /// </summary>
    public class ButtonWithProgressRingSupport : Button
    {
        public static readonly DependencyProperty IsInProgressProperty =
            DependencyProperty.Register(nameof(IsInProgress), typeof(bool), typeof(ButtonWithProgressRingSupport),
                new PropertyMetadata(false, (d, e) => ((ButtonWithProgressRingSupport)d).showProgress((bool)e.NewValue)));

        public bool IsInProgress
        {
            get => (bool)GetValue(IsInProgressProperty);
            set => SetValue(IsInProgressProperty, value);
        }

        private void showProgress(bool isInProgress)
        {
            IsHitTestVisible = !isInProgress;
            Cursor = isInProgress ? Cursors.Wait : null;
            Opacity = isInProgress ? 0.6 : 1;
        }
    }
}
