/*
 * Base class for onboarding flows. It tracks which step of one flow type the signed-in user is on,
 * and publishes that step along with a derived flow state. Every user change reloads the stored
 * progress from the database and picks either the first step or the next one. Subclasses report
 * finished steps through MarkStepAsCompletedAndAdvanceToNext, which moves the in-memory step first
 * and then persists it. Subclasses share CurrentStep and the state stream and combine them into
 * their own hint observables.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Services.Onboarding
{
    public abstract class OnboardingFlow : IOnboardingFlow
    {
        protected IInteractorFactory InteractorFactory { get; }
        protected IAnalyticsService AnalyticsService { get; }
        protected IDatabaseQueryFactory DatabaseQueryFactory { get; }

        protected OnboardingFlowType FlowType { get; }
        
        /// <summary>
        /// Set on each user change before progress is loaded, and passed to every read and write of
        /// progress.
        /// </summary>
        protected long UserServerId { get; private set; }
        
        protected IOnboardingService OnboardingService { get; }
        
        protected ITimeService TimeService { get; }
        
        protected ISchedulerProvider SchedulerProvider { get; }

        public IObservable<OnboardingFlowState> State { get; private set; }
        
        /// <summary>
        /// Starts as null, so subscribers see no step until the stored progress has loaded; a null
        /// step also means the flow is completed.
        /// </summary>
        protected BehaviorSubject<OnboardingStep> CurrentStep { get; } = new BehaviorSubject<OnboardingStep>(null);

        /// <summary>
        /// Replays only the latest state, so a late subscriber still gets the current state at
        /// once.
        /// </summary>
        private readonly ReplaySubject<OnboardingFlowState> state = new ReplaySubject<OnboardingFlowState>(1);
        /// <summary>
        /// Set to true when loading progress throws; State is gated on it through WhereLatestFrom
        /// with IsFalse.
        /// </summary>
        private readonly BehaviorSubject<bool> hasOnboardingFailed = new BehaviorSubject<bool>(false);

        protected OnboardingFlow(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            OnboardingFlowType flowType,
            IOnboardingService onboardingService,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider)
        {
            FlowType = flowType;
            InteractorFactory = interactorFactory;
            DatabaseQueryFactory = databaseQueryFactory;
            AnalyticsService = analyticsService;
            OnboardingService = onboardingService;
            TimeService = timeService;
            SchedulerProvider = schedulerProvider;
            
            State = state
                .WhereLatestFrom(hasOnboardingFailed, IsFalse)
                .AsObservable();

            // The subscription lives as long as the flow, and every emitted user triggers a fresh
            // load of progress.
            interactorFactory.User
                .ObserveChanges()
                .Execute()
                .Subscribe(onUserChange);
        }
        
        private void onUserChange(User loggedInUser)
        {
            UserServerId = loggedInUser.ServerId.Value;
            loadUserOnboardings();
        }

        private async void loadUserOnboardings()
        {
            try
            {
                var userOnboarding = await DatabaseQueryFactory
                    .UserOnboarding
                    .GetUserOnboardingForFlow(UserServerId, FlowType)
                    .Execute();

                // No stored record means the user has not finished any step of this flow yet, so
                // it starts at the first step; otherwise it resumes after the last finished step.
                var nextStep = userOnboarding is null
                    ? OnboardingFlowsRepository.GetFirstStep(FlowType)
                    : OnboardingFlowsRepository.GetNextStep(userOnboarding.LastFinishedStep);
                
                advanceTo(nextStep);
            }
            catch
            {
                // Any failure in the query or the step lookup is tracked and raises the failure
                // flag; nothing is retried here.
                AnalyticsService.Track(new OnboardingFailedEvent());
                hasOnboardingFailed.OnNext(true);
            }
        }

        protected async Task<Unit> MarkStepAsCompletedAndAdvanceToNext(OnboardingStep step)
        {
            // The in-memory step moves before the write, so observers update without waiting for
            // the database.
            var nextStep = OnboardingFlowsRepository.GetNextStep(step);
            advanceTo(nextStep);

            // The record built from the finished step is what a later load resumes from.
            var updatedUserOnboarding = new UserOnboarding(UserServerId, step);
            return await updateUserOnboarding(updatedUserOnboarding);
        }
        
        public async Task<Unit> SkipStep(OnboardingElement element)
        {
            // Looks up the step of this flow that shows the given element and completes it as if
            // the user had finished it.
            var step = OnboardingFlowsRepository.GetStepByElement(FlowType, element);
            return await MarkStepAsCompletedAndAdvanceToNext(step);
        }

        public async Task<Unit> DismissFlow()
        {
            // Publishes Completed at once, then stores the flow's last step so that a later load
            // resumes after it instead of at the first step.
            advanceTo(null);

            var lastStep = OnboardingFlowsRepository.GetLastStepFor(FlowType);
            var userOnboarding = new UserOnboarding(UserServerId, lastStep);
            return await updateUserOnboarding(userOnboarding);
        }
        
        private void advanceTo(OnboardingStep step)
        {
            // CurrentStep emits before state, so a state subscriber reading CurrentStep.Value
            // already sees the new step.
            CurrentStep.OnNext(step);

            // Example: a first step with Sequence 1 gives NotStarted, a step with Sequence 2 gives
            // Active, and a null step gives Completed.
            var flowState = step switch
            {
                null => OnboardingFlowState.Completed,
                { Sequence: 1 } => OnboardingFlowState.NotStarted,
                _ => OnboardingFlowState.Active
            };

            state.OnNext(flowState);
        }

        private Task<Unit> updateUserOnboarding(UserOnboarding userOnboarding)
            => DatabaseQueryFactory
                .UserOnboarding
                .UpdateUserOnboarding(userOnboarding)
                .Execute();
    }
}
