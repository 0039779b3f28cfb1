/*
 * Provides a no-op implementation of IOnboardingService in which every onboarding flow is already
 * finished. Each nested class fills one flow interface. Hints always report false, report methods
 * return completed tasks or do nothing, and all flows share one base that reports the Completed
 * state. Callers can use it in place of a real service without checking whether onboarding is
 * enabled.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Services.Onboarding
{
    public sealed class DisabledOnboardingService : IOnboardingService
    {
        /// <summary>
        /// Common base for every disabled flow. Dismissing or skipping a step finishes at once with
        /// Unit, because there is no step to persist or advance.
        /// </summary>
        private class DisabledFlowBase : IOnboardingFlow
        {
            public Task<Unit> DismissFlow() => Task.FromResult(Unit.Default);
            public Task<Unit> SkipStep(OnboardingElement _) => Task.FromResult(Unit.Default);
            /// <summary>
            /// Created once per flow object. Each subscriber receives Completed and then
            /// completion, so anything waiting for a flow to finish proceeds immediately.
            /// </summary>
            public IObservable<OnboardingFlowState> State { get; } = Observable.Return(OnboardingFlowState.Completed);
        }

        private sealed class DisabledBasicOnboardingFlow : DisabledFlowBase, IBasicOnboardingFlow
        {
            /// <summary>
            /// Expression-bodied hint properties build a new single-value observable on every read.
            /// Each one emits false once and completes, so bound hints stay hidden.
            /// </summary>
            public IObservable<bool> ShowDescriptionHint => Observable.Return(false);
            public IObservable<bool> ShowStartButtonHint => Observable.Return(false);
            public IObservable<bool> ShowProjectButtonHint => Observable.Return(false);
            public IObservable<bool> ShowTagsButtonHint => Observable.Return(false);
            public IObservable<bool> ShowBillableButtonHint => Observable.Return(false);
            public IObservable<bool> ShowStopButtonHint => Observable.Return(false);
            public IObservable<bool> ShowListViewHint => Observable.Return(false);
            /// <summary>
            /// Report methods return an already completed task, so awaiting callers continue
            /// synchronously without any state change.
            /// </summary>
            public Task ReportDescriptionEntered() => Task.CompletedTask;
            public Task ReportTimeEntryStarted() => Task.CompletedTask;
            public Task ReportProjectSelected() => Task.CompletedTask;
            public Task ReportTagsDropdownClosed() => Task.CompletedTask;
            public Task ReportBillableButtonClicked() => Task.CompletedTask;
            public Task ReportStopButtonClicked() => Task.CompletedTask;
            public Task ReportTimeEntryEditDialogOpened() => Task.CompletedTask;
        }

        /// <summary>
        /// The manual mode flow interface needs nothing beyond the base members, so the body is
        /// empty.
        /// </summary>
        private sealed class DisabledManualModeOnboardingFlow : DisabledFlowBase, IManualModeOnboardingFlow { }

        private sealed class DisabledCalendarOnboardingFlow : DisabledFlowBase, ICalendarOnboardingFlow
        {
            public IObservable<bool> ShowCalendarTabHint => Observable.Return(false);
            public IObservable<bool> ShowTimelineActivityHint => Observable.Return(false);
            public IObservable<bool> ShowExternalCalendarHint => Observable.Return(false);
            /// <summary>
            /// The flag is ignored. The void report methods in this class have no effect.
            /// </summary>
            public void ReportCalendarSettingsOpenedOrClosed(bool state) { }
            public Task ReportCalendarTabOpened() => Task.CompletedTask;
            public void ReportTimeEntryEditDialogClosed() { }
            public void ReportTimeEntryEditDialogOpened() { }
        }

        /// <summary>
        /// The pomodoro flow is disabled like the others. Its State from the base reports Completed
        /// to anything that depends on it.
        /// </summary>
        private sealed class DisabledPomodoroOnboardingFlow : DisabledFlowBase, IPomodoroOnboardingFlow
        {
            public IObservable<bool> ShowPomodoroViewTabHint => Observable.Return(false);
            public void ReportTimeEntryEditDialogOpened() { }
            public void ReportTimeEntryEditDialogClosed() { }
            public Task ReportPomodoroViewTabOpened() => Task.CompletedTask;
        }

        private sealed class DisabledShortcutsFeaturesVisibilityFlow : DisabledFlowBase, IShortcutsFeaturesVisibilityFlow
        {
            public IObservable<bool> ShowShortcutsOnboarding => Observable.Return(false);
            public Task ReportShortcutsOnboardingClosed() => Task.CompletedTask;
        }

        private sealed class DisabledTimeEntrySharingFlow : DisabledFlowBase, ITimeEntrySharingFlow
        {
            public IObservable<bool> ShowPlusShortcutHint => Observable.Return(false);
            public Task ReportTimeEntrySharingDropDownOpen() => Task.CompletedTask;
        }

        private sealed class DisabledAutotrackingOnboardingFlow : DisabledFlowBase, IAutotrackingOnboardingFlow
        {
            public IObservable<bool> ShowAutoTrackButtonHint => Observable.Return(false);
            public Task ReportAutoTrackDialogOpen() => Task.CompletedTask;
        }

        /// <summary>
        /// Each flow is created once per service instance, and the same object is returned on every
        /// access, unlike the hint observables, which are built on each read.
        /// </summary>
        public IBasicOnboardingFlow BasicOnboarding { get; } = new DisabledBasicOnboardingFlow();
        public IManualModeOnboardingFlow ManualModeOnboarding { get; } = new DisabledManualModeOnboardingFlow();
        public ICalendarOnboardingFlow CalendarOnboarding { get; } = new DisabledCalendarOnboardingFlow();
        public IPomodoroOnboardingFlow PomodoroOnboarding { get; } = new DisabledPomodoroOnboardingFlow();
        public IShortcutsFeaturesVisibilityFlow ShortcutsFeaturesVisibility { get; } = new DisabledShortcutsFeaturesVisibilityFlow();
        public ITimeEntrySharingFlow TimeEntrySharingOnboarding { get; } = new DisabledTimeEntrySharingFlow();
        public IAutotrackingOnboardingFlow AutotrackingOnboarding { get; } = new DisabledAutotrackingOnboardingFlow();
    }
}
