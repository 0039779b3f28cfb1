using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Splat;
using Weldeza.Shared;
using Weldeza.Shared.Models.Settings;
using Weldeza.WPF.Windows;
using Screen = System.Windows.Forms.Screen;
using StoredWindowState = Weldeza.Shared.Models.Settings.WindowState;

namespace Weldeza.WPF.Extensions
{
    /// <summary>
    /// Showing windows for view models, bringing them forward, and keeping their stored size,
    /// position and state on a screen that exists.
    /// </summary>
    public static class WindowExtensions
    {
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr handle);

        public static void BringOnTop(this Window window)
        {
            if (window.WindowState == System.Windows.WindowState.Minimized)
                window.WindowState = System.Windows.WindowState.Normal;

            window.Show();
            window.Activate();
            // Toggling Topmost lifts the window above others without keeping it there.
            var topmost = window.Topmost;
            window.Topmost = true;
            window.Topmost = topmost;
            window.Focus();
        }

        /// <summary>
        /// Gives the window its handle, saved geometry and activation while it stays hidden, so the
        /// tray icon, hotkeys and menus work before it is first shown.
        /// </summary>
        public static void ActivateHidden(this Window window, WindowStateSettings state)
        {
            window.ApplyStateSettings(state);
            window.ShowActivated = false;
            window.Show();
            window.Hide();
            window.ShowActivated = true;
        }

        /// <summary>
        /// Opens the window registered for the view model, owned by the given window.
        /// </summary>
        public static IWindowFor<TViewModel> OpenChildWindow<TViewModel>(this Window owner, TViewModel viewModel)
            where TViewModel : class
        {
            var window = createWindowFor(viewModel);
            window.Owner = owner;
            window.Show();
            return window;
        }

        /// <summary>
        /// Opens the window registered for the view model, without an owner, in front of others.
        /// </summary>
        public static IWindowFor<TViewModel> OpenWindowOnTop<TViewModel>(this TViewModel viewModel)
            where TViewModel : class
        {
            var window = createWindowFor(viewModel);
            window.Show();
            window.Activate();
            return window;
        }

        public static WindowStateSettings GetStateSettings(this Window window,
            bool position, bool size, bool state, bool isMaximized, bool isMinimized)
        {
            var bounds = window.WindowState == System.Windows.WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            var windowState = (StoredWindowState)window.WindowState;
            var keepState = state
                && (windowState != StoredWindowState.Maximized || isMaximized)
                && (windowState != StoredWindowState.Minimized || isMinimized);

            return new WindowStateSettings(
                left: position ? (int)bounds.Left : Option.None,
                top: position ? (int)bounds.Top : Option.None,
                width: size ? (int)bounds.Width : Option.None,
                height: size ? (int)bounds.Height : Option.None,
                state: keepState ? windowState : Option.None);
        }

        public static void ApplyStateSettings(this Window window, WindowStateSettings settings)
        {
            if (!settings.HasValue)
                return;

            settings.Left.Match(left => window.Left = left, () => { });
            settings.Top.Match(top => window.Top = top, () => { });
            settings.Width.Match(width => window.Width = width, () => { });
            settings.Height.Match(height => window.Height = height, () => { });
            settings.State.Match(state => window.WindowState = (System.Windows.WindowState)state, () => { });

            window.EnsureVisibleOnScreen();
        }

        /// <summary>
        /// A window left on a screen that is gone is moved back onto the primary screen.
        /// </summary>
        public static void EnsureVisibleOnScreen(this Window window)
        {
            var bounds = new Rect(window.Left, window.Top, Math.Max(window.Width, window.MinWidth), Math.Max(window.Height, window.MinHeight));
            if (double.IsNaN(bounds.Width) || double.IsNaN(bounds.Height))
                bounds.Size = new Size(window.MinWidth, window.MinHeight);

            if (Screen.AllScreens.Any(screen => toDeviceIndependent(window, screen.WorkingArea).IntersectsWith(bounds)))
                return;

            var workArea = SystemParameters.WorkArea;
            window.Left = workArea.Left + (workArea.Width - bounds.Width) / 2;
            window.Top = workArea.Top + (workArea.Height - bounds.Height) / 2;
        }

        /// <summary>
        /// The working area of the screen the window is on, in device-independent units.
        /// </summary>
        public static Rect GetCurrentScreenRectangle(this Window window)
            => toDeviceIndependent(window, Screen.FromHandle(new WindowInteropHelper(window).Handle).WorkingArea);

        /// <summary>
        /// True when WPF still renders the window at another DPI than the screen it is now on.
        /// </summary>
        public static bool HasStaleDpiScale(this Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
                return false;

            var screenScale = GetDpiForWindow(handle) / 96.0;
            return Math.Abs(VisualTreeHelper.GetDpi(window).DpiScaleX - screenScale) > 0.01;
        }

        private static IWindowFor<TViewModel> createWindowFor<TViewModel>(TViewModel viewModel)
            where TViewModel : class
        {
            var window = Locator.Current.GetService<IWindowFor<TViewModel>>()
                ?? throw new InvalidOperationException($"No window is registered for {typeof(TViewModel).Name}.");
            window.ViewModel = viewModel;
            return window;
        }

        private static Rect toDeviceIndependent(Window window, System.Drawing.Rectangle pixels)
        {
            var dpi = VisualTreeHelper.GetDpi(window);
            return new Rect(pixels.Left / dpi.DpiScaleX, pixels.Top / dpi.DpiScaleY,
                pixels.Width / dpi.DpiScaleX, pixels.Height / dpi.DpiScaleY);
        }
    }
}
