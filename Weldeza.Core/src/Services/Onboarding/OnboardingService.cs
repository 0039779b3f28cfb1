/*
 * Builds and holds one instance of each onboarding flow, so callers reach every flow through a
 * single service. Each flow receives the same dependencies plus this service, which lets flows
 * read one another's state. For example, the Pomodoro and shortcuts flows read
 * BasicOnboarding.State, and the time entry sharing flow reads ShortcutsFeaturesVisibility.State,
 * from their constructors.
 */
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.Onboarding
{
    public class OnboardingService : IOnboardingService
    {
        public IBasicOnboardingFlow BasicOnboarding { get; }
        
        public IManualModeOnboardingFlow ManualModeOnboarding { get; }
        
        public ICalendarOnboardingFlow CalendarOnboarding { get; }
        
        public IPomodoroOnboardingFlow PomodoroOnboarding { get; }
        
        public IShortcutsFeaturesVisibilityFlow ShortcutsFeaturesVisibility { get; }
        
        public ITimeEntrySharingFlow TimeEntrySharingOnboarding { get; }
        
        public IAutotrackingOnboardingFlow AutotrackingOnboarding { get; }

        public OnboardingService(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider)
        {
            // Only these three dependencies are checked here; timeService and schedulerProvider
            // are passed on as given.
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(databaseQueryFactory, nameof(databaseQueryFactory));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));

            // Each flow gets this service while it is still being constructed, so assignment order
            // matters: BasicOnboarding must be set before any flow whose constructor reads its
            // State.
            BasicOnboarding = new BasicOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);

            // Each flow's base constructor subscribes to user changes, so creating the service
            // starts every flow loading its stored progress.
            ManualModeOnboarding = new ManualModeOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);
            
            PomodoroOnboarding = new PomodoroOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);
            
            CalendarOnboarding = new CalendarOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);
            
            // Assigned before TimeEntrySharingOnboarding because that flow's constructor reads
            // this property's State; swapping the two would hand it a null property.
            ShortcutsFeaturesVisibility = new ShortcutsFeaturesVisibilityFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);
            
            TimeEntrySharingOnboarding = new TimeEntrySharingOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);

            AutotrackingOnboarding = new AutotrackingOnboardingFlow(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                timeService,
                schedulerProvider,
                this);
        }
    }
}
