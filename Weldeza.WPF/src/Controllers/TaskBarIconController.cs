/*
 * Ties the main window to its tray icon. Closing the window is cancelled and turned into hiding
 * it. A left click on the tray icon either hides a window that was just in use or brings it to the
 * front, and the time of the window's last deactivation tells these two cases apart.
 * UpdateStatusIcon swaps the tray and window icons between running and inactive versions, and
 * theme changes restyle the icon, its context menu and the tooltip. CleanupTaskbarIcon releases
 * the window subscriptions and then the icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Reactive.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Views;
using Weldeza.WPF.Windows;

namespace Weldeza.WPF.Controllers
{
    public class TaskBarIconController
    {
        /// <summary>
        /// A deactivation less than this many seconds before a tray click counts as the window
        /// having just been in use.
        /// </summary>
        private const int windowDeactivationTimeInSeconds = 1;

        private readonly MainWindow window;
        private readonly TaskbarIcon taskbarIcon;
        private readonly CompositeDisposable disposable = new CompositeDisposable();
        private readonly TrayToolTipView trayToolTipView = new TrayToolTipView();

        /// <summary>
        /// Set on every Deactivated event; until the first one it keeps its default minimum value,
        /// so the elapsed time is huge and the window never counts as just closed.
        /// </summary>
        private DateTimeOffset lastDeactivatedTimestamp;

        public TaskBarIconController(MainWindow window, TaskbarIcon taskbarIcon)
        {
            this.window = window;
            this.taskbarIcon = taskbarIcon;

            window.Events().Closing
                .Subscribe(minimizeToTray)
                .DisposeWith(disposable);

            window.Events().Deactivated
                .Subscribe(_ => lastDeactivatedTimestamp = DateTimeOffset.UtcNow)
                .DisposeWith(disposable);

            // One tooltip view serves for the whole lifetime; SetViewModel supplies its data
            // later.
            taskbarIcon.TrayToolTip = trayToolTipView;

            taskbarIcon.ContextMenu = new System.Windows.Controls.ContextMenu();

            taskbarIcon.TrayLeftMouseUp += onTaskbarIconOnTrayLeftMouseUp;

            Services.Theming.ThemeChanged.Subscribe(() =>
            {
                taskbarIcon?.UpdateDefaultStyle();
                taskbarIcon?.ContextMenu.UpdateDefaultStyle();
                trayToolTipView?.UpdateDefaultStyle();
            });

            // Starts with the inactive icons until a caller reports a running entry.
            UpdateStatusIcon(false);
        }

        public void SetViewModel(TrayToolTipViewModel viewModel)
        {
            // Setting DataContext feeds the view's bindings, and ViewModel is set to the same
            // object.
            trayToolTipView.DataContext = viewModel;
            trayToolTipView.ViewModel = viewModel;
        }

        public void UpdateStatusIcon(bool isRunning)
        {
            // The running flag picks both the tray icon and, below, the window icon, so the two
            // always show the same state.
            var name = isRunning ? "toggltray.ico" : "toggltray_inactive.ico";
            var iconResource = $"Resources/Graphics/{name}";

            var windowIconName = isRunning ? "welvilor.ico" : "welvilor_inactive.ico";
            var windowUri = new Uri($"pack://application:,,,/Resources/Graphics/{windowIconName}");
            try
            {
                using var stream = WpfUtils.GetResourceStream(iconResource);

                // The tray icon is loaded at the system small icon size; the stream is disposed
                // when the try block ends.
                taskbarIcon.Icon = new Icon(stream, SystemInformation.SmallIconSize);

                window.Icon = BitmapFrame.Create(windowUri);
            }
            catch
            {
                // Trying to do as little as possible here.
                // No reason to push the exceptions (user won't care if icon can't be loaded)
                // No reason to log (we'd end up with hundreds of log entries that mean nothing)
            }
        }

        private void minimizeToTray(CancelEventArgs args)
        {
            // Cancelling keeps the window object and the application alive; the window is only
            // hidden, so a tray click can show it again.
            args.Cancel = true;

            window.Hide();
        }

        private void onTaskbarIconOnTrayLeftMouseUp(object sender, RoutedEventArgs args)
        {
            var deactivationDelta = TimeSpan.FromSeconds(windowDeactivationTimeInSeconds);
            // Example: deactivated 0.3 s before the click gives true; 5 s before gives false.
            var windowWasJustClosed = (DateTimeOffset.UtcNow - lastDeactivatedTimestamp) < deactivationDelta;

            // Hides only when all three hold; a hidden or minimized window, or one deactivated a
            // second or more ago, is brought on top instead.
            if (window.IsVisible && window.WindowState != WindowState.Minimized && windowWasJustClosed)
            {
                window.HideAndSaveVisibilityState();
                return;
            }

            window.BringOnTop();
        }

        internal void CleanupTaskbarIcon()
        {
            // Does nothing when there is no icon.
            if (taskbarIcon == null)
                return;

            // Disposing the subscriptions first means later window closes are no longer cancelled;
            // the icon is then hidden and cleared before it is disposed.
            disposable.Dispose();
            taskbarIcon.Visibility = Visibility.Hidden;
            taskbarIcon.Icon = null;
            taskbarIcon.Dispose();
        }
    }
}
