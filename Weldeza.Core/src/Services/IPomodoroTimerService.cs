/*
 * Declares the Pomodoro timer. It exposes observables for the current PomodoroState, progress as
 * time and percentage, running state and notifications, plus a BehaviorRelay holding visibility.
 * Its commands start, continue, stop, skip and resume focus and break sessions.
 */
using System;
using System.Reactive;
using Weldeza.Core.Analytics;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Services
{
    public interface IPomodoroTimerService : IDisposable
    {
        IObservable<PomodoroState> CurrentState { get; }
        IObservable<TimeSpan> ProgressTime { get; }
        IObservable<double> ProgressPercentage { get; }
        IObservable<bool> IsRunning { get; }
        BehaviorRelay<bool> IsVisible { get; }
        IObservable<PomodoroNotificationMessage> Notification { get; }
        IObservable<Unit> ForceCloseNotification { get; }

        void StartFocus();
        void ContinueFocus(ContinuePomodoroTimeEntryDto timeEntryToContinue);
        /// <summary>
        /// Task is written in full because Weldeza.Shared.Models, also imported here, has its own
        /// Task type, so a bare Task would be ambiguous.
        /// </summary>
        System.Threading.Tasks.Task StopFocusOrStartBreak();
        void StartBreak();
        System.Threading.Tasks.Task StopBreakOrStartFocus();
        System.Threading.Tasks.Task SkipRunningSession();
        /// <summary>
        /// askForConfirmation defaults to true, and the outcome comes back as a bool.
        /// </summary>
        System.Threading.Tasks.Task<bool> StopSession(bool askForConfirmation = true);
        System.Threading.Tasks.Task ResumeSession(TimeEntry timeEntry = null);

        System.Threading.Tasks.Task<bool> ConfirmNewTimeEntryStart();
        System.Threading.Tasks.Task ShowDisabledFeaturesDisclaimerIfNeeded();
    }
}
