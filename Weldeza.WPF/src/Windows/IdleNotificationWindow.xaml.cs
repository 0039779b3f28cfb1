/*
 * Shows the idle-time notification for IdleNotificationViewModel. It displays how long and since
 * when the user was idle and the running time entry, and it binds four buttons to the view model's
 * commands. Escape or the view model's CloseNotification signal closes it. Window state is saved
 * when the window closes and restored from saved settings at the end of OnActivated, and losing
 * activation pulls the window back to the top.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;
using Weldeza.Shared.Extensions;
using ReactiveUI;

namespace Weldeza.WPF.Windows
{
    public partial class IdleNotificationWindow : DisposableSubscriptionWindow<IdleNotificationViewModel>
    {
        public IdleNotificationWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable d)
        {
            this.OneWayBind(ViewModel,
                    vm => vm.IdleTime,
                    view => view.durationText.Text,
                    time => string.Format(Weldeza.Shared.Resources.ForTimeSpan, time.ToHoursAndMinutes()))
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                    vm => vm.RunningEntry,
                    view => view.timeEntryLabel.TimeEntry)
                .DisposeWith(d);

            // ObserveOnMainThread puts the assignment on the UI thread, since WPF controls may
            // only be changed from their dispatcher thread.
            ViewModel.IdleSinceFormatted
                .Select(time => string.Format(Weldeza.Shared.Resources.YouHaveBeenIdleSince, time))
                .ObserveOnMainThread()
                .Subscribe(text => timeText.Text = text)
                .DisposeWith(d);

            Observable.Merge(
                    this.Events().KeyDown
                        .Where(args => args.Key == Key.Escape)
                        .SelectUnit(),
                    ViewModel.CloseNotification
                )
                .Subscribe(_ => Close())
                .DisposeWith(d);

            // The edit dialog is bound to the application's main window rather than to this
            // notification, so it opens there.
            var mainWindow = Application.Current.MainWindow;
            ViewModel.OpenEditTimeEntryDialog.BindToView(mainWindow)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.KeepTime,
                    view => view.keepTimeButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.DiscardTime,
                    view => view.discardTimeButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.DiscardAndContinue,
                    view => view.discardAndContinueButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.AddAsNewEntry,
                    view => view.addAsNewEntryButton)
                .DisposeWith(d);


            // The state is captured during Closing, while the window still holds its final size
            // and position.
            this.Events().Closing
                .Subscribe((CancelEventArgs _) => saveWindowState())
                .DisposeWith(d);

            // The saved state is applied after all bindings are set up, using the current stored
            // value.
            this.ApplyStateSettings(ViewModel.IdleNotificationWindowState
                .CurrentValue);
        }

        /// <summary>
        /// Whenever another window takes activation, this window sets itself topmost and
        /// reactivates, so the notification stays in front until it is answered.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            Topmost = true;
            Activate();
        }

        private void saveWindowState()
        {
            var windowState = this.GetStateSettings(true, true, true, true, true);
            ViewModel.IdleNotificationWindowState.Save(windowState);
        }
    }
}
