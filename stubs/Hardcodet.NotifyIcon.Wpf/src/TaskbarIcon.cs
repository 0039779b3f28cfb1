// Stand-in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon (package not served here): the notification
// area icon is a Windows Forms NotifyIcon; a left click raises TrayLeftMouseUp, a right click opens
// the ContextMenu, and custom balloons are popups in the work area's bottom-right corner. The
// TrayToolTip is kept but not shown (NotifyIcon shows text tooltips only).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Icon = System.Drawing.Icon;
using Forms = System.Windows.Forms;

[assembly: System.Windows.Markup.XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseUpEvent =
            EventManager.RegisterRoutedEvent(nameof(TrayLeftMouseUp), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon notifyIcon = new();
        private Popup balloon;
        private DispatcherTimer balloonTimer;

        static TaskbarIcon()
            => VisibilityProperty.OverrideMetadata(typeof(TaskbarIcon),
                new PropertyMetadata(Visibility.Visible, (d, _) => ((TaskbarIcon)d).updateVisible()));

        public TaskbarIcon() => notifyIcon.MouseUp += onMouseUp;

        public event RoutedEventHandler TrayLeftMouseUp
        {
            add => AddHandler(TrayLeftMouseUpEvent, value);
            remove => RemoveHandler(TrayLeftMouseUpEvent, value);
        }

        public Icon Icon
        {
            get => notifyIcon.Icon;
            set
            {
                notifyIcon.Icon = value;
                updateVisible();
            }
        }

        public UIElement TrayToolTip { get; set; }

        public void ShowBalloonTip(string title, string message, Icon customIcon, bool largeIcon = false)
            => notifyIcon.ShowBalloonTip(10000, title, message, Forms.ToolTipIcon.None);

        /// <summary>
        /// Replaces any balloon still open; with a timeout (milliseconds) the balloon closes itself.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloonContent, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();
            balloonContent.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var workArea = SystemParameters.WorkArea;
            balloon = new Popup
            {
                Child = balloonContent,
                PopupAnimation = animation,
                AllowsTransparency = true,
                StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - balloonContent.DesiredSize.Width,
                VerticalOffset = workArea.Bottom - balloonContent.DesiredSize.Height
            };
            balloon.IsOpen = true;

            if (timeout is { } milliseconds)
            {
                balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
                balloonTimer.Tick += (_, _) => CloseBalloon();
                balloonTimer.Start();
            }
        }

        public void CloseBalloon()
        {
            balloonTimer?.Stop();
            balloonTimer = null;
            if (balloon is null)
                return;

            balloon.IsOpen = false;
            balloon.Child = null;
            balloon = null;
        }

        public void Dispose()
        {
            CloseBalloon();
            notifyIcon.Dispose();
        }

        private void updateVisible() => notifyIcon.Visible = Visibility == Visibility.Visible && notifyIcon.Icon is not null;

        private void onMouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(TrayLeftMouseUpEvent, this));
                return;
            }

            if (e.Button != Forms.MouseButtons.Right || ContextMenu is null)
                return;

            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // The menu's window must be in the foreground, or it stays open after clicks elsewhere.
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                SetForegroundWindow(source.Handle);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
