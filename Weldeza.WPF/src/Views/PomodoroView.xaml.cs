/*
 * Renders a circular Pomodoro timer and keeps it in step with a PomodoroViewModel. The constructor
 * builds the 60 dial ticks once. WhenActivated then wires the commands, the sounds toggle and the
 * view model's streams, and every subscription is disposed on deactivation. CurrentState decides
 * which buttons show and which brush colours the ring, ProgressTime fills the mm:ss label, and
 * ProgressPercentage redraws the progress arc. The ring, the arc and the ticks all share the
 * geometry constants below.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ModernWpf.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using static System.Windows.Visibility;
using UIExtensions = Weldeza.WPF.Extensions.ObservableExtensions;

namespace Weldeza.WPF.Views
{
    public partial class PomodoroView : ReactiveUserControl<PomodoroViewModel>
    {
        /// <summary>
        /// Geometry is in device-independent units for a 274-wide square. The centre is written as
        /// the literal 137 rather than derived from timerDiameter, so the three must be changed
        /// together.
        /// </summary>
        const double timerDiameter = 274;
        const double centerX = 137;
        const double centerY = 137;
        const double radius = timerDiameter / 2;
        /// <summary>
        /// The arc is drawn along the middle line of this stroke, so it sits half of this value
        /// inside the radius.
        /// </summary>
        const double strokeThickness = 18;
        const double dialLineInnerMargin = 12;
        const double dialLineWidth = 6;
        const double endEllipseRadius = 5;
        const double viewMargin = 40;

        public PomodoroView()
        {
            InitializeComponent();

            // Ticks are built once per instance, outside WhenActivated, so reactivating the view
            // does not add them again.
            createDialLines();

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            this.BindCommand(ViewModel, vm => vm.StartFocus, view => view.StartFocusButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.StopFocus, view => view.StopFocusButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.StartBreak, view => view.StartBreakButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.SkipBreak, view => view.SkipBreakButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.StopSession, view => view.StopSessionButton).DisposeWith(disposable);
            // SkipThisBreakButton runs the same StopSession command as StopSessionButton. The
            // state mapping below shows the two buttons in different states.
            this.BindCommand(ViewModel, vm => vm.StopSession, view => view.SkipThisBreakButton).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.OpenPreferences, view => view.PomodoroSettingsButton).DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.SoundsEnabled, view => view.SoundsEnabledToggleButton.IsChecked)
                .DisposeWith(disposable);

            // Each value the OpenPreferences command yields is opened as a child of the window
            // that hosts this view.
            ViewModel.OpenPreferences
                .Subscribe(preferences => Window.GetWindow(this).OpenChildWindow(preferences))
                .DisposeWith(disposable);

            ViewModel.PomodoroStartNewSessionConfirmationDialog
                .BindToView(this)
                .DisposeWith(disposable);

            ViewModel.CurrentState
                .Subscribe(updateUIForState)
                .DisposeWith(disposable);

            ViewModel.ProgressTime
                .Subscribe(time => TimeTextBlock.Text = time.ToString(@"mm\:ss"))
                .DisposeWith(disposable);

            ViewModel.ProgressPercentage
                .Subscribe(updateProgressPath)
                .DisposeWith(disposable);

            // The contextual buttons' rich text is reassigned on theme changes.
            // ObserveOnMainThread keeps these control writes on the UI thread.
            Services.Theming.ThemeChanged
                .StartImmediately()
                .ObserveOnMainThread()
                .Subscribe(updateContextualButtons)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Draws the elapsed share of the session clockwise from twelve o'clock along the ring.
        /// </summary>
        private void updateProgressPath(double percentage)
        {
            // The ring follows the stroke's centre line: 137 - 18 / 2 = 128.
            var ringRadius = radius - strokeThickness / 2;
            ProgressPath.Visibility = percentage <= 0 ? Collapsed : Visible;
            // At 100% the arc's start and end points coincide, and an ArcSegment between equal
            // points draws nothing, so a full circle is used instead.
            if (percentage >= 100)
            {
                ProgressPath.Data = new EllipseGeometry(new Point(centerX, centerY), ringRadius, ringRadius);
                return;
            }

            // The angle is measured clockwise from twelve o'clock. For 25%, angle = π/2 and end =
            // (137 + 128, 137 - 0) = (265, 137), which is three o'clock. Sin gives x and minus cos
            // gives y because canvas y grows downward.
            var angle = percentage / 100 * 2 * Math.PI;
            var end = new Point(centerX + ringRadius * Math.Sin(angle), centerY - ringRadius * Math.Cos(angle));
            // isLargeArc switches on above 50%. Without it WPF would take the shorter way between
            // start and end, and 75% would draw like 25%.
            var arc = new ArcSegment(end, new Size(ringRadius, ringRadius), 0, percentage > 50, SweepDirection.Clockwise, true);
            ProgressPath.Data = new PathGeometry(new[]
            {
                new PathFigure(new Point(centerX, centerY - ringRadius), new PathSegment[] { arc }, false)
            });
        }

        /// <summary>
        /// The Unit value is ignored; only the timing of the theme change matters.
        /// </summary>
        private void updateContextualButtons(Unit unit)
        {
            PomodoroSettingsRichTextBlock.FormattedText = Weldeza.Shared.Resources.PomodoroSettings;
            StopSessionRichTextBlock.FormattedText = Weldeza.Shared.Resources.EndFocusSession;
            SkipThisBreakRichTextBlock.FormattedText = Weldeza.Shared.Resources.SkipThisBreak;
        }

        /// <summary>
        /// Each known state maps to a fixed set of visible controls; the sounds toggle shows only
        /// during Focus. For an unrecognised state, the default arms collapse every button and pick
        /// the accent brush. The label switches then throw NotSupportedException after those
        /// changes have already been applied.
        /// </summary>
        private void updateUIForState(PomodoroState state)
        {
            (StartFocusButton.Visibility,
             StopFocusButton.Visibility,
             StartBreakButton.Visibility,
             SkipBreakButton.Visibility,
             SoundsEnabledToggleButton.Visibility) = state switch
            {
                PomodoroState.FocusIdle
                    => (Visible, Collapsed, Collapsed, Collapsed, Collapsed),
                PomodoroState.Focus
                    => (Collapsed, Visible, Collapsed, Collapsed, Visible),
                PomodoroState.BreakIdle
                    => (Collapsed, Collapsed, Visible, Collapsed, Collapsed),
                PomodoroState.Break
                    => (Collapsed, Collapsed, Collapsed, Visible, Collapsed),
                _   => (Collapsed, Collapsed, Collapsed, Collapsed, Collapsed)
            };

            (StopSessionButton.Visibility,
             SkipThisBreakButton.Visibility,
             PomodoroSettingsButton.Visibility) = state switch
             {
                 PomodoroState.FocusIdle
                     => (Collapsed, Collapsed, Visible),
                 PomodoroState.Focus
                     => (Visible, Collapsed, Collapsed),
                 PomodoroState.BreakIdle
                     => (Collapsed, Visible, Collapsed),
                 PomodoroState.Break
                     => (Visible, Collapsed, Collapsed),
                 _   => (Collapsed, Collapsed, Collapsed)
             };

            var resourceKey = state switch
            {
                PomodoroState.FocusIdle => "Brush.Accent",
                PomodoroState.Focus => "Brush.Orange",
                PomodoroState.BreakIdle => "Brush.Success",
                PomodoroState.Break => "Brush.Success",
                _   => "Brush.Accent"
            };

            // Resource references rather than fixed brushes let the ring recolour itself when the
            // theme swaps the brush resources, without waiting for another state change.
            BackgroundProgressEllipse.SetResourceReference(Shape.StrokeProperty, resourceKey);
            ProgressPath.SetResourceReference(Shape.StrokeProperty, resourceKey);

            StateTextBlock.Text = state switch
            {
                PomodoroState.FocusIdle => Weldeza.Shared.Resources.Focus,
                PomodoroState.Focus => Weldeza.Shared.Resources.Focus,
                PomodoroState.BreakIdle => Weldeza.Shared.Resources.Break,
                PomodoroState.Break => Weldeza.Shared.Resources.Break,
                _ => throw new NotSupportedException($"Unknown Pomodoro state: {state}")
            };

            StatusTextBlock.Text = state switch
            {
                PomodoroState.FocusIdle => Weldeza.Shared.Resources.PomodoroReady,
                PomodoroState.Focus => Weldeza.Shared.Resources.PomodoroRunning,
                PomodoroState.BreakIdle => Weldeza.Shared.Resources.PomodoroRelax,
                PomodoroState.Break => Weldeza.Shared.Resources.PomodoroRelax,
                _ => throw new NotSupportedException($"Unknown Pomodoro state: {state}")
            };
        }

        private void createDialLines()
        {
            // This is the distance from the centre to the outer end of each tick: 137 - 18 - 12 =
            // 107. Before rotation a tick therefore runs from y = 30 to y = 36, just inside the
            // ring.
            const double lineLength = radius - strokeThickness - dialLineInnerMargin;

            // The 60 ticks are 6° apart around the centre. Every fifth one (i = 0, 5, …, 55,
            // twelve in all) is a thicker mark with the stronger brush.
            for (var i = 0; i < 60; i++)
            {
                var isBigLine = i % 5 == 0;
                var line = new Line
                {
                    StrokeThickness = isBigLine ? 2 : 1,
                    X1 = centerX,
                    Y1 = centerY - lineLength,
                    X2 = centerX,
                    Y2 = centerY - lineLength + dialLineWidth,
                    RenderTransform = new RotateTransform(i * 6, centerX, centerY)
                };

                // A resource reference keeps the ticks in line with theme changes, since they are
                // never rebuilt.
                line.SetResourceReference(Shape.StrokeProperty, isBigLine ? "Brush.UI" : "Brush.UI_020");
                CanvasDialLines.Children.Add(line);
            }
        }
    }
}
