/*
 * Computes calendar onboarding hint visibility by combining CurrentStep with BehaviorSubject flags
 * fed by UI reports, the user record's At time and a timer. The calendar tab hint needs the
 * pomodoro flow completed, at least a day since user.At, and no edit dialog open. The external
 * calendar hint appears five minutes after its step becomes current, and only while settings are
 * closed. Opening settings clears whichever settings hint belongs to the current step, and a
 * settings-closed report advances the step.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.Onboarding
{
    /// <summary>
    /// Drives the calendar tour; it only begins once the basic flow reaches the calendar tab step and the
    /// pomodoro tour has completed.
    /// </summary>
    public class CalendarOnboardingFlow : OnboardingFlow, ICalendarOnboardingFlow
    {
        /// <summary>
        /// TimeSpan.FromDays turns this into 24 hours in setUpSignInTimeObservable.
        /// </summary>
        private const int requiredDaysSinceLoginToShowCalendarHint = 1;

        public IObservable<bool> ShowCalendarTabHint { get; }
        public IObservable<bool> ShowExternalCalendarHint { get; }
        public IObservable<bool> ShowTimelineActivityHint { get; }

        /// <summary>
        /// Starts true, because no edit dialog is open when the flow is created.
        /// </summary>
        private readonly BehaviorSubject<bool> timeEntryEditDialogClosed = new BehaviorSubject<bool>(true);
        /// <summary>
        /// Stays false until setUpSignInTimeObservable has loaded the user and subscribed.
        /// </summary>
        private readonly BehaviorSubject<bool> enoughTimeHasPassedForMainCalendarHints = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Only the five-minute timer sets this, and nothing here sets it back to false.
        /// </summary>
        private readonly BehaviorSubject<bool> enoughTimeHasPassedForCalendarSettingsHints = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> calendarSettingsAreOpen = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Kept as subjects, rather than plain derived streams, so hideHint can push false into
        /// them directly.
        /// </summary>
        private readonly BehaviorSubject<bool> showExternalCalendarHint = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> showTimelineActivityHint = new BehaviorSubject<bool>(false);

        public CalendarOnboardingFlow(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            IOnboardingService onboardingService)
            : base(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                OnboardingFlowType.CalendarView,
                onboardingService,
                timeService,
                schedulerProvider)
        {
            // The returned task is not awaited, so the constructor continues while the user query
            // runs, and the main calendar hint stays off until it completes.
            setUpSignInTimeObservable(databaseQueryFactory, timeService);

            // CombineLatest emits once all four sources have a value. The three local subjects
            // supply theirs on subscription.
            ShowCalendarTabHint = CurrentStep.CombineLatest(
                OnboardingService.PomodoroOnboarding.State,
                enoughTimeHasPassedForMainCalendarHints,
                timeEntryEditDialogClosed,
                shouldShowCalendarTabHint);

            ShowExternalCalendarHint = showExternalCalendarHint;
            CurrentStep
                .CombineLatest(
                    enoughTimeHasPassedForCalendarSettingsHints,
                    calendarSettingsAreOpen,
                    shouldShowExternalCalendarHint)
                .Subscribe(showExternalCalendarHint);
            // Each emission of this step starts a new five-minute timer.
            CurrentStep
                .Where(step => step?.Element == OnboardingElement.CalendarSettingsForExternalCalendar)
                .Subscribe(startTimerForExternalCalendarConnectionHint);

            ShowTimelineActivityHint = showTimelineActivityHint;
            // The timeline hint has no time or settings condition: it turns on as soon as its step
            // is current, and hideHint can turn it off.
            CurrentStep
                .Select(step => step?.Element == OnboardingElement.CalendarSettingsForTimelineActivity)
                .Subscribe(showTimelineActivityHint);
            
            calendarSettingsAreOpen
                .Where(CommonFunctions.IsTrue)
                .Subscribe(hideHint);

            // Only false values that pass WherePrevious(IsTrue) reach advanceStep.
            calendarSettingsAreOpen.WherePrevious(CommonFunctions.IsTrue)
                .Where(CommonFunctions.IsFalse)
                .Subscribe(advanceStep);
        }

        /// <summary>
        /// For example, if every condition holds except that the pomodoro state is not Completed,
        /// the result is false.
        /// </summary>
        private static bool shouldShowCalendarTabHint(
            OnboardingStep step,
            OnboardingFlowState pomodoroFlowState,
            bool enoughTimeHasPassed,
            bool dialogIsClosed)
            => step?.Element == OnboardingElement.CalendarViewTab
               && pomodoroFlowState == OnboardingFlowState.Completed
               && dialogIsClosed
               && enoughTimeHasPassed;

        /// <summary>
        /// The hint is hidden while settings are open, because the user is already where it points.
        /// </summary>
        private static bool shouldShowExternalCalendarHint(
            OnboardingStep step,
            bool enoughTimeHasPassed,
            bool settingsOpened)
            => step?.Element == OnboardingElement.CalendarSettingsForExternalCalendar
               && enoughTimeHasPassed
               && !settingsOpened;

        /// <summary>
        /// The user is read once, so user.At is fixed. The comparison is re-run on each
        /// CurrentDateTimeObservable tick or step change, and the step value itself is ignored.
        /// </summary>
        private async Task setUpSignInTimeObservable(IDatabaseQueryFactory databaseQueryFactory, ITimeService timeService)
        {
            var user = await databaseQueryFactory.User.Get().Execute();

            var timeToShowCalendarHint = TimeSpan.FromDays(requiredDaysSinceLoginToShowCalendarHint);
            CurrentStep
                .CombineLatest(timeService.CurrentDateTimeObservable,
                    (_, time) => hasEnoughTimePassedToShowCalendarHints(time, timeToShowCalendarHint, user))
                .Subscribe(enoughTimeHasPassedForMainCalendarHints);
        }

        /// <summary>
        /// For example, with user.At at 10:00, a now of 09:59 the next day gives 23h59m, which is
        /// below one day, so false; at 10:00 it becomes true.
        /// </summary>
        private static bool hasEnoughTimePassedToShowCalendarHints(
            DateTimeOffset now,
            TimeSpan timeToShowCalendarHint,
            User user)
            => now - user.At >= timeToShowCalendarHint;

        public async Task ReportCalendarTabOpened()
        {
            if (CurrentStep.Value?.Element != OnboardingElement.CalendarViewTab)
                return;

            await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
        }

        /// <summary>
        /// The timer fires once on the background scheduler, so the flag and any dependent hint
        /// update emit on that thread.
        /// </summary>
        private void startTimerForExternalCalendarConnectionHint()
        {
            var timeToCalendarHint = TimeSpan.FromMinutes(5);
            Observable.Timer(timeToCalendarHint, SchedulerProvider.BackgroundScheduler)
                .Subscribe(_ => enoughTimeHasPassedForCalendarSettingsHints.OnNext(true));
        }

        /// <summary>
        /// An open dialog suppresses the calendar tab hint until the matching closed report
        /// arrives.
        /// </summary>
        public void ReportTimeEntryEditDialogOpened() => timeEntryEditDialogClosed.OnNext(false);

        public void ReportTimeEntryEditDialogClosed() => timeEntryEditDialogClosed.OnNext(true);

        /// <summary>
        /// One entry point serves both directions: true triggers hideHint, and a qualifying false
        /// triggers advanceStep.
        /// </summary>
        public void ReportCalendarSettingsOpenedOrClosed(bool opened) => calendarSettingsAreOpen.OnNext(opened);

        /// <summary>
        /// Only the hint that belongs to the current step is cleared.
        /// </summary>
        private void hideHint()
        {
            if (CurrentStep.Value?.Element == OnboardingElement.CalendarSettingsForExternalCalendar)
                showExternalCalendarHint.OnNext(false);
            
            if (CurrentStep.Value?.Element == OnboardingElement.CalendarSettingsForTimelineActivity)
                showTimelineActivityHint.OnNext(false);
        }

        private async Task advanceStep()
        {
            // With no current step there is nothing to mark complete.
            if (CurrentStep.Value == null) return;
            await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
        }
    }
}
