/*
 * Publishes, for each element of the basic onboarding tour, a stream saying whether its hint
 * should show, and turns UI reports into step completion. Every hint stream is derived from the
 * base class's CurrentStep. The start and stop hints also combine it with a locally cached running
 * time entry, so each appears only when the timer is in the matching state. Each Report method
 * first checks that the current step belongs to the reported element, then calls
 * MarkStepAsCompletedAndAdvanceToNext.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Models;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using System.Reactive.Subjects;

namespace Weldeza.Core.Services.Onboarding
{
    public class BasicOnboardingFlow : OnboardingFlow, IBasicOnboardingFlow
    {
        /// <summary>
        /// Holds the latest running entry, or null when none is running. It starts at null, so the
        /// start hint can show before the interactor has emitted. ReportDescriptionEntered also
        /// reads its Value synchronously.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry = new BehaviorSubject<TimeEntry>(null);

        public IObservable<bool> ShowDescriptionHint { get; }

        public IObservable<bool> ShowStartButtonHint { get; }

        public IObservable<bool> ShowProjectButtonHint { get; }

        public IObservable<bool> ShowTagsButtonHint { get; }

        public IObservable<bool> ShowBillableButtonHint { get; }

        public IObservable<bool> ShowStopButtonHint { get; }

        public IObservable<bool> ShowListViewHint { get; }

        public BasicOnboardingFlow(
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
                  OnboardingFlowType.Basic,
                  onboardingService,
                  timeService,
                  schedulerProvider)
        {
            // Pushes every running-entry emission into the subject, so the combined hint streams
            // and the synchronous Value check see the same latest entry.
            interactorFactory.TimeEntries.ObserveRunningTimeEntry(false)
                .Execute()
                .Subscribe(runningTimeEntry);

            // With no current step, the null-conditional comparison yields false, so the hint
            // stays hidden.
            ShowDescriptionHint = CurrentStep.Select(s => s?.Element == OnboardingElement.TimerDescriptionField);
            // Because runningTimeEntry is a BehaviorSubject, it emits on subscription, so this
            // stream waits only on CurrentStep before its first value.
            ShowStartButtonHint = CurrentStep.CombineLatest(
                runningTimeEntry,
                startButtonHintConditions);
            ShowProjectButtonHint = CurrentStep.Select(s => s?.Element == OnboardingElement.TimerProjectButton);
            ShowTagsButtonHint = CurrentStep.Select(s => s?.Element == OnboardingElement.TimerTagButton);
            ShowBillableButtonHint = CurrentStep.Select(s => s?.Element == OnboardingElement.TimerBillableButton);
            ShowStopButtonHint = CurrentStep.CombineLatest(
                runningTimeEntry,
                stopButtonHintConditions);
            ShowListViewHint = CurrentStep.Select(s => s?.Element == OnboardingElement.ListViewEntry);
        }

        /// <summary>
        /// For example, if the step is TimerStartButton but an entry is already running, this
        /// returns false and the hint stays hidden until the entry stops.
        /// </summary>
        private bool startButtonHintConditions(OnboardingStep step, TimeEntry runningTimeEntry)
            => step != null
               && step.Element == OnboardingElement.TimerStartButton
               && runningTimeEntry == null;

        /// <summary>
        /// Mirrors the start rule: the stop hint needs the TimerStopButton step and a non-null
        /// running entry.
        /// </summary>
        private bool stopButtonHintConditions(OnboardingStep step, TimeEntry runningTimeEntry)
            => step != null
               && step.Element == OnboardingElement.TimerStopButton
               && runningTimeEntry != null;

        public async Task ReportDescriptionEntered()
        {
            if (CurrentStep.Value?.Element != OnboardingElement.TimerDescriptionField)
                return;

            // When an entry is already running, this passes the step that GetNextStep returns,
            // rather than the current step, to MarkStepAsCompletedAndAdvanceToNext.
            if (runningTimeEntry.Value != null)
            {
                var nextStep = OnboardingFlowsRepository.GetNextStep(CurrentStep.Value);
                await MarkStepAsCompletedAndAdvanceToNext(nextStep);
                return;
            }

            await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
        }

        public async Task ReportTimeEntryStarted()
            => await stepFinishedForElement(OnboardingElement.TimerStartButton);

        public async Task ReportProjectSelected()
            => await stepFinishedForElement(OnboardingElement.TimerProjectButton);

        public async Task ReportTagsDropdownClosed()
            => await stepFinishedForElement(OnboardingElement.TimerTagButton);

        public async Task ReportBillableButtonClicked()
            => await stepFinishedForElement(OnboardingElement.TimerBillableButton);

        public async Task ReportStopButtonClicked()
            => await stepFinishedForElement(OnboardingElement.TimerStopButton);

        /// <summary>
        /// The ListViewEntry step counts as done when the edit dialog opens, not when the list is
        /// merely shown.
        /// </summary>
        public async Task ReportTimeEntryEditDialogOpened()
            => await stepFinishedForElement(OnboardingElement.ListViewEntry);

        /// <summary>
        /// Reports for an element that is not the current step's are ignored. Once CurrentStep has
        /// moved on, a repeated or out-of-order UI event no longer advances the tour.
        /// </summary>
        private async Task stepFinishedForElement(OnboardingElement element)
        {
            if (CurrentStep.Value?.Element != element)
                return;

            await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
        }
    }
}
