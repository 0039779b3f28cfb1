/*
 * Decides when to show the shortcuts onboarding. The shortcuts step must be current, basic
 * onboarding must be completed, at least two days must have passed since the user's stored
 * timestamp, and at least five visible time entries must exist. The elapsed-time check runs on a
 * stream built after the user record loads and feeds a subject. Closing the onboarding finishes
 * the step.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;
using System.Linq;

namespace Weldeza.Core.Services.Onboarding
{
    public class ShortcutsFeaturesVisibilityFlow : OnboardingFlow, IShortcutsFeaturesVisibilityFlow
    {
        private const int requiredTimeEntriesToShowShortcutsOnboarding = 5;
        private static readonly TimeSpan timeToShowShortcutsOnboarding = TimeSpan.FromDays(2);

        public IObservable<bool> ShowShortcutsOnboarding { get; }

        /// <summary>
        /// Starts as false, so the hint stays hidden until the first elapsed-time check has run.
        /// </summary>
        private readonly BehaviorSubject<bool> enoughTimeHasPassedForShortcutsOnboarding = new BehaviorSubject<bool>(false);

        public ShortcutsFeaturesVisibilityFlow(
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
                OnboardingFlowType.ShortcutsFeaturesVisibility,
                onboardingService,
                timeService,
                schedulerProvider)
        {
            setUpSignInTimeObservable(databaseQueryFactory, timeService);

            var timeEntries = interactorFactory
                .TimeEntries
                .ObserveAllTimeEntriesVisibleToUser()
                .Execute();

            // Recomputes whenever the step, the basic flow state, the elapsed-time flag or the
            // time entries change.
            ShowShortcutsOnboarding = Observable.CombineLatest(
                CurrentStep,
                OnboardingService.BasicOnboarding.State,
                enoughTimeHasPassedForShortcutsOnboarding,
                timeEntries,
                shouldShowShortcutsOnboarding);
        }

        /// <summary>
        /// Example: with four visible time entries the count check fails, and a fifth entry makes
        /// it pass if the other conditions hold.
        /// </summary>
        private static bool shouldShowShortcutsOnboarding(
            OnboardingStep step,
            OnboardingFlowState basicFlowState,
            bool enoughTimePassed,
            System.Collections.Generic.IEnumerable<TimeEntry> timeEntries)
            => step != null
               && step.Element == OnboardingElement.Shortcuts
               && basicFlowState == OnboardingFlowState.Completed
               && enoughTimePassed
               && timeEntries.Count() >= requiredTimeEntriesToShowShortcutsOnboarding;

        private async Task setUpSignInTimeObservable(IDatabaseQueryFactory databaseQueryFactory, ITimeService timeService)
        {
            // The user is read once, so later changes to the user record are not seen by this
            // check.
            var user = await databaseQueryFactory
                .User
                .Get()
                .Execute();

            // Recomputed each time the step or the current time emits, and pushed into the subject
            // that ShowShortcutsOnboarding reads.
            CurrentStep
                .CombineLatest(
                    timeService.CurrentDateTimeObservable,
                    (_, time) => hasEnoughTimePassedToShowDesktopShortcutsHint(time, timeToShowShortcutsOnboarding, user))
                .Subscribe(enoughTimeHasPassedForShortcutsOnboarding);
        }

        /// <summary>
        /// Example: with user.At at 10:00 on one day and now at 10:00 two days later, the
        /// difference is exactly 48 hours, which meets the two-day threshold.
        /// </summary>
        private static bool hasEnoughTimePassedToShowDesktopShortcutsHint(
            DateTimeOffset now,
            TimeSpan timeToShowShortcutsOnboarding,
            User user)
            => now - user.At >= timeToShowShortcutsOnboarding;

        public async Task ReportShortcutsOnboardingClosed()
        {
            // Finishes the step only when shortcuts is the one shown; otherwise closing does
            // nothing.
            if (CurrentStep.Value?.Element == OnboardingElement.Shortcuts)
            {
                await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
            }
        }
    }
}
