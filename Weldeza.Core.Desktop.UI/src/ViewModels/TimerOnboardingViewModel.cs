/*
 * Passes hint visibility streams from the onboarding service straight to the view and wraps the
 * service's skip and dismiss operations as reactive commands. The constructor reads the service's
 * basic flow and time entry sharing flow once and copies their observables; the commands instead
 * reach the service again each time they run. Each skip command comes from one helper bound to a
 * single onboarding element. A subject lets the view push billable button states, and only true
 * values reach the basic flow as a click report.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Exposes which onboarding hints to show and commands that skip single hints or dismiss whole
    /// onboarding flows.
    /// </summary>
    public class TimerOnboardingViewModel
    {
        /// <summary>
        /// Kept so the commands can reach the onboarding flows when they execute, long after the
        /// constructor has returned.
        /// </summary>
        private readonly IOnboardingService onboardingService;

        /// <summary>
        /// These streams are the flow objects' own observables, assigned with no filtering or
        /// scheduling added here.
        /// </summary>
        public IObservable<bool> ShowDescriptionHint { get; }
        public IObservable<bool> ShowStartButtonHint { get; }
        public IObservable<bool> ShowProjectButtonHint { get; }
        public IObservable<bool> ShowTagsButtonHint { get; }
        public IObservable<bool> ShowBillableButtonHint { get; }
        public IObservable<bool> ShowStopButtonHint { get; }
        public IObservable<bool> ShowTimeEntrySharingPlusShortcutHint { get; }

        public ReactiveCommand<Unit, Unit> SkipDescriptionHint { get; }
        public ReactiveCommand<Unit, Unit> SkipStartHint { get; }
        public ReactiveCommand<Unit, Unit> SkipStopHint { get; }
        public ReactiveCommand<Unit, Unit> SkipProjectHint { get; }
        public ReactiveCommand<Unit, Unit> SkipTagHint { get; }
        public ReactiveCommand<Unit, Unit> SkipBillableHint { get; }
        public ReactiveCommand<Unit, Unit> DismissBasicOnboarding { get; }
        public ReactiveCommand<Unit, Unit> SkipTimeEntrySharingPlusHint { get; }
        public ReactiveCommand<Unit, Unit> DismissTimeEntrySharingOnboarding { get; }

        /// <summary>
        /// Created before the constructor body runs, so the subscription below is in place before
        /// the view can push any value; false values are dropped.
        /// </summary>
        public Subject<bool> BillableButtonIsPressed { get; } = new Subject<bool>();

        public TimerOnboardingViewModel(IOnboardingService onboardingService)
        {
            this.onboardingService = onboardingService;

            var basicOnboarding = onboardingService.BasicOnboarding;
            ShowDescriptionHint = basicOnboarding.ShowDescriptionHint;
            ShowStartButtonHint = basicOnboarding.ShowStartButtonHint;
            ShowProjectButtonHint = basicOnboarding.ShowProjectButtonHint;
            ShowTagsButtonHint = basicOnboarding.ShowTagsButtonHint;
            ShowBillableButtonHint = basicOnboarding.ShowBillableButtonHint;
            ShowStopButtonHint = basicOnboarding.ShowStopButtonHint;
            // Unlike the six hints above, this one comes from the time entry sharing flow.
            ShowTimeEntrySharingPlusShortcutHint = onboardingService.TimeEntrySharingOnboarding.ShowPlusShortcutHint;

            SkipDescriptionHint = createSkipHintCommand(OnboardingElement.TimerDescriptionField);
            SkipStartHint = createSkipHintCommand(OnboardingElement.TimerStartButton);
            SkipStopHint = createSkipHintCommand(OnboardingElement.TimerStopButton);
            SkipProjectHint = createSkipHintCommand(OnboardingElement.TimerProjectButton);
            SkipTagHint = createSkipHintCommand(OnboardingElement.TimerTagButton);
            SkipBillableHint = createSkipHintCommand(OnboardingElement.TimerBillableButton);
            SkipTimeEntrySharingPlusHint = createSkipHintCommand(OnboardingElement.SharePlusButton);
            // The dismiss commands produce the Unit returned by the service's DismissFlow, so an
            // exception from it surfaces through the command's error handling.
            DismissBasicOnboarding = ReactiveCommand.CreateFromTask(dismissBasicOnboarding);
            DismissTimeEntrySharingOnboarding = ReactiveCommand.CreateFromTask(dismissTimeEntrySharingOnboarding);

            // Pressing the billable button completes the billable step of the basic flow.
            BillableButtonIsPressed
                .Where(isPressed => isPressed)
                .Subscribe(_ => basicOnboarding.ReportBillableButtonClicked());
        }

        /// <summary>
        /// Every skip command acts on the basic onboarding flow, including the one for the time
        /// entry sharing hint.
        /// </summary>
        private ReactiveCommand<Unit, Unit> createSkipHintCommand(OnboardingElement element)
            => ReactiveCommand.CreateFromTask(() => skipHint(element));

        /// <summary>
        /// Dismisses the entire basic flow, not just the hint currently shown.
        /// </summary>
        private async Task<Unit> dismissBasicOnboarding()
        {
            // Reads BasicOnboarding from the service at execution time rather than reusing the
            // constructor's local.
            return await onboardingService.BasicOnboarding.DismissFlow();
        }

        /// <summary>
        /// Only the time entry sharing flow is dismissed here; the basic flow is left as it was.
        /// </summary>
        private async Task<Unit> dismissTimeEntrySharingOnboarding()
        {
            return await onboardingService.TimeEntrySharingOnboarding.DismissFlow();
        }

        /// <summary>
        /// Receives the element captured when the command was created, e.g. SkipStopHint always
        /// passes TimerStopButton to SkipStep.
        /// </summary>
        private async Task<Unit> skipHint(OnboardingElement element)
        {
            return await onboardingService.BasicOnboarding.SkipStep(element);
        }
    }
}
