/*
 * Hosts a compact timer window that restyles an embedded timer view when constructed, then on each
 * activation wires reactive handlers for dragging, snapping to screen edges, resizing from either
 * side, saving position and size, recovering after display or power changes, a right-click
 * cogwheel menu, and blocking Alt+Space and Alt+F4. Every subscription is added to the disposable
 * passed to OnActivated, so it lives only as long as that activation. Saved window state is
 * applied after all handlers are wired. Edit dialogs and attached content dialogs are shown on the
 * application's main window, not here.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using ModernWpf.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Controllers;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Windows
{
    public partial class MiniTimerWindow : DisposableSubscriptionWindow<MiniTimerViewModel>, ICanAttachDialog
    {
        private const double maxWidth = 1200;
        private const double minWidth = 124;
        /// <summary>
        /// A window edge closer than this many units to a screen edge is snapped onto it.
        /// </summary>
        private const double snapLimit = 30;
        /// <summary>
        /// Snapped windows are pushed this far beyond the screen edge.
        /// </summary>
        private const double containerMargin = 6;
        private const double rowHeight = 52;
        private const double minProjectButtonWidth = 80;
        /// <summary>
        /// Width kept free beside the project button; see setupResizing for how the button's
        /// maximum width follows from it.
        /// </summary>
        private const double projectButtonRightMargin = 220;

        private readonly MenuFlyout cogwheelMenu = new MenuFlyout();

        public MiniTimerWindow()
        {
            InitializeComponent();
            setupLayout();
        }

        protected override void OnActivated(CompositeDisposable disposable)
        {
            // DataContext is set first so XAML bindings resolve against the view model before the
            // handlers below run.
            DataContext = ViewModel;
            timerView.ViewModel = ViewModel.TimerViewModel;

            setupCogwheelMenu(disposable);
            setupMovingWindowByDraggingWithMouse(disposable);
            setupSnappingToScreenBorders(disposable);
            setupSavingWindowState(disposable);
            setupOffScreenRecovery(disposable);
            setupResizing(disposable);
            preventDefaultShortcuts(disposable);
            bindOpenEditTimeEntryDialogToWindow(disposable);

            this.ApplyStateSettings(ViewModel.MiniTimerWindowState.CurrentValue);
        }

        private void bindOpenEditTimeEntryDialogToWindow(CompositeDisposable disposable)
        {
            // The edit dialog is bound to the main window, so it opens there rather than inside
            // this small window.
            var mainWindow = System.Windows.Application.Current.MainWindow;

            ViewModel.TimerViewModel.OpenEditTimeEntryDialog.BindToView(mainWindow)
                .DisposeWith(disposable);
        }

        private void preventDefaultShortcuts(CompositeDisposable disposable)
        {
            preventDefaultWindowMenuShortcut().DisposeWith(disposable);
            preventWindowCloseShortcut().DisposeWith(disposable);
        }

        private void setupResizing(CompositeDisposable disposable)
        {
            this.WhenAnyValue(view => view.layoutRoot.ActualWidth)
                .Subscribe(containerWidth =>
                {
                    // For example, a 400-wide container gives 400 - 220 = 180, while a 250-wide
                    // container gives 30, which is raised to the 80 minimum.
                    var availableWidth = Math.Max(containerWidth - projectButtonRightMargin, minProjectButtonWidth);
                    timerView.projectButton.rootGrid.MaxWidth = availableWidth;
                })
                .DisposeWith(disposable);

            // The left thumb passes its raw delta because moving that edge must change both Left
            // and Width.
            leftResizeThumb.Events().DragDelta
                .Select(args => args.HorizontalChange)
                .Subscribe(resizeOnLeftThumbChange)
                .DisposeWith(disposable);

            // The right edge only changes Width; for example 1190 + 20 = 1210 is clamped to 1200.
            rightResizeThumb.Events().DragDelta
                .Select(args => Width + args.HorizontalChange)
                .Select(width => width.Clamp(minWidth, maxWidth))
                .Subscribe(width => Width = width)
                .DisposeWith(disposable);
        }

        private void setupSavingWindowState(CompositeDisposable disposable)
        {
            // State is saved on closing and after the window has stopped moving for half a second,
            // so a drag produces one save; Throttle emits off the UI thread, hence the hop back to
            // the main thread.
            Observable.Merge(
                this.Events().Closing.SelectUnit(),
                this.Events().LocationChanged.Throttle(TimeSpan.FromSeconds(0.5)).SelectUnit())
                .ObserveOnMainThread()
                .Subscribe(saveWindowState)
                .DisposeWith(disposable);
        }

        private void setupOffScreenRecovery(CompositeDisposable disposable)
        {
            // Display changes and resume often fire in bursts, so they are collapsed into one
            // recovery pass 500 ms after the last event.
            Observable.Merge(
                    SystemEventsExtensions.ObserveDisplaySettingsChanged(),
                    SystemEventsExtensions.ObservePowerModeChanged(PowerModes.Resume))
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOnMainThread()
                    .Subscribe(recoverFromDisplayChange)
                    .DisposeWith(disposable);
        }

        private void recoverFromDisplayChange()
        {
            this.EnsureVisibleOnScreen();
            // BeginInvoke defers the recreation until the current handler has finished, rather
            // than replacing the window from inside its own callback.
            if (this.HasStaleDpiScale())
            {
                Dispatcher.BeginInvoke(new Action(CogWheelMenuController.Instance.RecreateMiniTimer));
            }
        }

        private void setupSnappingToScreenBorders(CompositeDisposable disposable)
        {
            var locationChanged = this.Events().LocationChanged;
            // On Windows 10 location updates are sampled every 100 ms; on other systems every
            // update is snapped.
            if (isWindows10())
            {
                locationChanged = locationChanged.Sample(TimeSpan.FromMilliseconds(100));
            }
            locationChanged.ObserveOnMainThread().Subscribe(snapToScreenEdges).DisposeWith(disposable);
        }

        private static bool isWindows10()
        {
            var version = Environment.OSVersion.Version;
            // Windows 11 also reports major version 10, so it is told apart by build numbers of
            // 22000 and above.
            return version.Major == 10 && version.Build < 22000;
        }

        /// <summary>
        /// Dragging starts only on the grid backgrounds, so presses on child controls such as text
        /// boxes keep working normally.
        /// </summary>
        private bool isDraggingAllowedToStartOn(object control)
            => control == timerView.timerGrid || control == timerView.rootGrid;

        private void setupMovingWindowByDraggingWithMouse(CompositeDisposable disposable)
        {
            timerViewContainer.Events().PreviewMouseMove
                .Where(args => args.LeftButton == MouseButtonState.Pressed
                            && isDraggingAllowedToStartOn(args.OriginalSource))
                .ObserveOnMainThread()
                .Subscribe(handleMouseMove)
                .DisposeWith(disposable);
        }

        private void setupCogwheelMenu(CompositeDisposable disposable)
        {
            var controller = CogWheelMenuController.Instance;
            // The menu is built and shortcuts are bound again on each activation.
            controller.CreateMenu(cogwheelMenu);
            controller.BindKeyboardShortcuts(this);

            // Right-clicks in allowed areas are marked handled, so no other context menu opens,
            // and the cogwheel menu is shown anchored to the timer grid.
            timerViewContainer.Events().PreviewMouseRightButtonDown
                .Where(args => isCogwheelMenuAllowedToOpenOn(args.OriginalSource))
                .DoHandleEvent()
                .Subscribe(() => cogwheelMenu.Show(timerView.timerGrid))
                .DisposeWith(disposable);
        }

        private void saveWindowState()
        {
            ViewModel.MiniTimerWindowState.Save(
                this.GetStateSettings(
                    position: true,
                    size: true,
                    state: true,
                    isMaximized: true,
                    isMinimized: true));
        }

        /// <summary>
        /// Matching key presses are marked handled; the empty Subscribe only keeps the pipeline
        /// alive.
        /// </summary>
        private IDisposable preventDefaultWindowMenuShortcut()
            => this.Events().KeyDown
                .Where(isWindowMenuShortcut)
                .DoHandleEvent()
                .Subscribe();

        private IDisposable preventWindowCloseShortcut()
            => this.Events().KeyDown
                .Where(isWindowCloseShortcut)
                .DoHandleEvent()
                .Subscribe();

        private static bool isWindowMenuShortcut(KeyEventArgs args)
            => args.SystemKey == Key.Space && Keyboard.Modifiers == ModifierKeys.Alt;

        /// <summary>
        /// Alt+F4 arrives as Key.System with the real key in SystemKey.
        /// </summary>
        private static bool isWindowCloseShortcut(KeyEventArgs args)
            => args.Key == Key.System && args.SystemKey == Key.F4;

        private void handleMouseMove()
        {
            // Resizing is switched off while dragging, because DragMove does not return until the
            // mouse button is released, and is then switched back on.
            ResizeMode = ResizeMode.NoResize;

            // The button is checked again because the event was rescheduled onto the main thread
            // and may have been released meanwhile; DragMove throws if the left button is not
            // down.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }

            ResizeMode = ResizeMode.CanResize;
        }

        private void snapToScreenEdges()
        {
            // Each axis is snapped on its own, and the left or top edge wins when both edges are
            // in range. For example, on a screen from 0 to 1920, Left 20 becomes -6; Left 1700
            // with width 200 leaves 20 to the right edge, so Left becomes 1920 - 200 + 6 = 1726.
            var screenSpace = this.GetCurrentScreenRectangle();

            var windowLeft = Left;
            var windowWidth = ActualWidth;
            if (Math.Abs(windowLeft - screenSpace.Left) < snapLimit)
            {
                Left = screenSpace.Left - containerMargin;
            }
            else if (Math.Abs(windowLeft + windowWidth - screenSpace.Right) < snapLimit)
            {
                Left = screenSpace.Right - ActualWidth + containerMargin;
            }

            var windowTop = Top;
            var windowHeight = ActualHeight;

            if (Math.Abs(windowTop - screenSpace.Top) < snapLimit)
            {
                Top = screenSpace.Top - containerMargin;
            }
            else if (Math.Abs(windowTop + windowHeight - screenSpace.Bottom) < snapLimit)
            {
                Top = screenSpace.Bottom - ActualHeight + containerMargin;
            }
        }

        private void setupLayout()
        {
            // Runs in the constructor after InitializeComponent, when the named timer view parts
            // exist; it overrides their default sizes and margins for this compact layout.
            timerView.descriptionPanel.Margin = new Thickness(0, 1, 0, 0);
            timerView.descriptionPanel.VerticalAlignment = VerticalAlignment.Top;
            timerView.descriptionTextBox.FontSize = 12;
            timerView.descriptionTextBox.Padding = new Thickness(3);
            timerView.descriptionTextBox.Height = 22;
            timerView.descriptionTextBox.MinHeight = 22;
            timerView.startStopDurationEditor.Margin = new Thickness(0, -10, 2, 0);
            timerView.startStopDurationEditor.DurationTextBox.FontSize = 16;
            timerView.startStopDurationEditor.DurationTextBox.Width = 64;
            timerView.startStopDurationEditor.DurationTextBox.MinWidth = 64;
            timerView.startStopDurationEditor.DurationTextBox.Padding = new Thickness(4);
            timerView.startStopDurationEditor.DurationTextBox.Height = 28;
            timerView.startStopDurationEditor.DurationTextBox.MinHeight = 28;
            timerView.startStopDurationEditor.Width = 64;
            timerView.propertiesPanel.Visibility = Visibility.Visible;
            timerView.propertiesPanel.SetGridPosition(0, 1);
            timerView.propertiesPanel.Margin = new Thickness(6, 16, 0, 0);

            timerView.projectButton.fullProjectTextBlock.FontSize = 12;

            timerView.startStopButton.Margin = new Thickness(0, -6, 8, 0);

            timerView.timerGrid.Margin = new Thickness(0);
            timerView.timerGrid.VerticalAlignment = VerticalAlignment.Top;
            // Fixes the first timer row at rowHeight so the window height stays constant.
            timerView.timerGrid.RowDefinitions[0].Height = new GridLength(rowHeight);

            timerView.tagButton.tagIcon.Margin = new Thickness(4);
            timerView.projectButton.projectIcon.Margin = new Thickness(0 + 6, 1 + 4, 0 + 6, 3 + 4);
            timerView.timeEntrySharingButton.inviteesIcon.Margin = new Thickness(0 + 6, 1, 0 + 4, 3);

            timerView.billableButton.Width = 20;
            timerView.billableButton.Height = 20;
        }

        private void resizeOnLeftThumbChange(double delta)
        {
            // A positive delta drags the left edge right and shrinks the window; Left and Width
            // always change by opposite amounts, so the right edge stays fixed. For example, Width
            // 300 and delta -20 gives Left - 20 and Width 320.
            var width = Width - delta;
            if (width > maxWidth)
            {
                // For example, Width 1190 and delta -30 would give 1220; diff is -10, so Left
                // moves 10 left and Width becomes exactly 1200.
                var diff = Width - maxWidth;
                Left += diff;
                Width -= diff;
                return;
            }

            if (width < minWidth)
            {
                // For example, Width 140 and delta 30 would give 110; diff is 16, so Width becomes
                // 124 and Left moves 16 right.
                var diff = Width - minWidth;
                Width = minWidth;
                Left += diff;
                return;
            }

            Left += delta;
            Width -= delta;
        }

        public IDisposable AttachDialog(ModernWpf.Controls.ContentDialog contentDialog)
        {
            var mainWindow = System.Windows.Application.Current.MainWindow;

            // The dialog is placed in grid row 1 of the main window's root grid, and that window
            // is brought forward so the dialog is visible.
            mainWindow.BringOnTop();
            var mainWindowContent = mainWindow.Content as Grid;

            contentDialog.SetGridPosition(1);

            return contentDialog.AttachTo(mainWindowContent);
        }

        private bool isCogwheelMenuAllowedToOpenOn(object controlClicked)
        {
            try
            {
                // The cogwheel menu is withheld inside the description box and duration editor,
                // leaving their right-clicks unhandled; any exception in the check also withholds
                // it.
                var clickedElement = controlClicked as DependencyObject;
                return !timerView.descriptionTextBox.ContainsVisualChild(clickedElement)
                       && !timerView.startStopDurationEditor.ContainsVisualChild(clickedElement);
            }
            catch
            {
                return false;
            }
        }
    }
}
