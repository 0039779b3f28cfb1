using System;

namespace Weldeza.Core.Services
{
    public partial class PomodoroTimerService
    {
        /// <summary>
        /// Counts a session against the clock: every tick updates the shown progress, and once the
        /// interval has passed the timer stops and onElapsed is told it was the timer that ended
        /// the session. A resumed session counts from the start of its running entry.
        /// </summary>
        private void startTimer(TimeSpan interval, Action<bool> onElapsed)
        {
            timerSubscription?.Dispose();

            var startTime = resumeTimerForTimeEntry?.Start ?? timeService.CurrentDateTime;
            progressTime.OnNext(getProgressTime(interval, startTime, timeService.CurrentDateTime, isCountdown.Value));

            IDisposable subscription = null;
            subscription = timeService.CurrentDateTimeObservable.Subscribe(now =>
            {
                progressTime.OnNext(getProgressTime(interval, startTime, now, isCountdown.Value));
                if (now - startTime < interval)
                    return;

                subscription?.Dispose();
                onElapsed(true);
            });
            timerSubscription = subscription;
        }
    }
}
