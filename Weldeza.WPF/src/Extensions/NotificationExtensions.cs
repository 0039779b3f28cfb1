/*
 * Shows tray notifications from the taskbar icon: reminders, pomodoro session endings, and
 * autotracking confirmations. Each builds a custom notification control whose callbacks close the
 * balloon before running the caller's actions. Display goes through TryShowCustomBalloon, which
 * retries on AppBar errors; reminders and pomodoro messages fall back to a native balloon tip when
 * the custom one fails. A failed autotracking confirmation is answered as declined.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Polly;
using Polly.Retry;
using System;
using System.Drawing;
using System.Media;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Shared;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Pomodoro;
using Weldeza.WPF.Controls.Notifications;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.Extensions
{
    using Resources = Weldeza.Shared.Resources;

    public static class NotificationExtensions
    {
        /// <summary>
        /// Only exceptions whose message contains "AppBar" are retried, up to 3 times, waiting 1, 2
        /// and 3 seconds (the attempt number in seconds). That allows up to 4 calls and 6 seconds
        /// of blocking sleep on the calling thread. Any other exception propagates at once.
        /// </summary>
        private static readonly RetryPolicy customBalloonRetryPolicy = Policy
            .Handle<Exception>(
                e => e.Message.Contains("AppBar")
            )
            .WaitAndRetry(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(attempt)
            );

        public static void ShowReminder(this TaskbarIcon taskbarIcon,
            Action bringWindowOnTop,
            Action startAndFocusDescription
        )
        {
            var reminderTitle = Resources.ReminderFromWelviLor;
            var reminderMessage = Resources.DontForgetToTrackYourTime;

            // The third callback closes the balloon, starts the description entry and brings the
            // window to the front, in that order.
            var weldezaNotification = new ReminderNotification(
                taskbarIcon.CloseBalloon,
                bringWindowOnTop,
                () =>
                {
                    taskbarIcon.CloseBalloon();
                    startAndFocusDescription();
                    bringWindowOnTop();
                }
            )
            {
                Title = reminderTitle,
                Message = reminderMessage
            };

            // The reminder closes itself after 10 seconds; a native balloon is used if the custom
            // one cannot be shown.
            showNotification(taskbarIcon, reminderTitle, reminderMessage, weldezaNotification, TimeSpan.FromSeconds(10));

        }

        /// <summary>
        /// Declared async void, so the caller cannot await it or catch failures from the
        /// preferences lookup below.
        /// </summary>
        public static async void ShowPomodoroNotification(
            this TaskbarIcon taskbarIcon,
            Action bringWindowOnTop,
            Action continueLast,
            Action startAndFocusDescription,
            PomodoroNotificationMessage message
        )
        {
            var reminderTitle = Resources.ReminderFromWelviLor;

            // Minutes are truncated, so a 25.9 minute session reports 25. Session types other than
            // Focus and Break give an empty message.
            var reminderMessage = message.SessionType switch
            {
                PomodoroSessionType.Focus => string.Format(Resources.PomodoroFocusSessionEnded, (int)message.Duration.TotalMinutes),
                PomodoroSessionType.Break => string.Format(Resources.PomodoroBreakSessionEnded, (int)message.Duration.TotalMinutes),
                _ => ""
            };

            // The continue button is disabled when there is no time entry to continue.
            var isContinueButtonDisabled = message?.TimeEntryToContinue == null;

            var weldezaNotification = new PomodoroNotification(
                taskbarIcon.CloseBalloon,
                bringWindowOnTop,
                () =>
                {
                    taskbarIcon.CloseBalloon();
                    continueLast();
                },
                () =>
                {
                    taskbarIcon.CloseBalloon();
                    startAndFocusDescription();
                    bringWindowOnTop();
                },
                isContinueButtonDisabled
            )
            {
                Title = reminderTitle,
                Message = reminderMessage
            };

            // Preferences are read after the notification is built, only to choose its timeout.
            var preferences = await WpfDependencyContainer.Instance.InteractorFactory.Preferences.Get().Execute();
            // Break endings with AutoStartFocus on close after 5 seconds; every other case passes
            // null, so no timeout is given.
            var duration = (message.SessionType == PomodoroSessionType.Break && preferences.PomodoroSettings.AutoStartFocus)
                ? TimeSpan.FromSeconds(5) : (TimeSpan?)null;

            showNotification(taskbarIcon, reminderTitle, reminderMessage, weldezaNotification, duration);

            // The sound plays after the notification, whether the custom or native form was shown.
            SystemSounds.Asterisk.Play();
        }

        public static void ShowAutotrackingCreateTimeEntryConfirmationNotification(
            this TaskbarIcon taskbarIcon,
            AutotrackingTimeEntryCreationRequest request,
            Action bringWindowOnTop,
            Action<bool> selectResult
        )
        {
            var reminderTitle = Resources.AutotrackingCreateTimeEntryConfirmationSubtitle;
            var reminderMessage = string.Format(Resources.AutotrackingCreateTimeEntryConfirmationTitle, request.Title);

            // Closing the balloon answers false and confirming answers true; the fourth callback
            // answers false without closing the balloon.
            var weldezaNotification = new AutotrackingCreateTimeEntryConfirmationNotification(
                () =>
                {
                    taskbarIcon.CloseBalloon();
                    selectResult(false);
                },
                bringWindowOnTop,
                () =>
                {
                    taskbarIcon.CloseBalloon();
                    selectResult(true);
                },
                () => selectResult(false)
            )
            {
                Title = reminderTitle,
                Message = reminderMessage
            };

            // No native fallback here: if the custom balloon cannot be shown, the request is
            // answered false at once.
            if (!taskbarIcon.TryShowCustomBalloon(weldezaNotification, PopupAnimation.Slide, (int)TimeSpan.FromSeconds(10).TotalMilliseconds))
            {
                selectResult(false);
            }
        }

        private static void showNotification(
           TaskbarIcon taskbarIcon,
           string notificationTitle,
           string notificationMessage,
           NotificationBase notification,
           TimeSpan? timeout = null
        )
        {
            // A null timeout stays null; a value is converted to whole milliseconds, for example
            // 10 seconds becomes 10000.
            var notificationDuration = timeout?.TotalMilliseconds;
            var duration = notificationDuration.HasValue ? (int?)notificationDuration : null;
            var customNotificationShown = taskbarIcon.TryShowCustomBalloon(notification, PopupAnimation.Slide, duration);
            if (!customNotificationShown)
            {
                taskbarIcon.ShowNativeNotification(notificationTitle, notificationMessage);
            }
        }

        public static void ShowNativeNotification(this TaskbarIcon taskbarIcon, string title, string message)
        {
            // The icon stream is disposed once the balloon tip has been shown; the icon is built
            // at the system's icon size.
            using (var icon = WpfUtils.GetResourceStream("Resources/Graphics/welvilor.ico"))
            {
                var bitmap = new Icon(icon, SystemInformation.IconSize);
                taskbarIcon.ShowBalloonTip(
                    title,
                    message,
                    bitmap,
                    true
                );
            }
        }

        /// <summary>
        /// Returns false on any exception, including AppBar errors that are still failing after the
        /// retries and errors that are never retried.
        /// </summary>
        public static bool TryShowCustomBalloon(this TaskbarIcon taskbarIcon,
            UIElement uiElement,
            PopupAnimation popupAnimation,
            int? timeout
        )
        {
            try
            {
                customBalloonRetryPolicy.Execute(
                    () => taskbarIcon.ShowCustomBalloon(
                        uiElement,
                        popupAnimation,
                        timeout
                    )
                );
                return true;
            }
            catch
            {
                // Ignored, we already handled it by returning false
            }

            return false;
        }
    }
}
