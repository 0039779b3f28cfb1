/*
 * Builds the main view's onboarding hint bindings for the calendar and pomodoro tabs. Each setup
 * method creates a command that skips its tab's hint step and a command that dismisses that tab's
 * whole onboarding flow. It also exposes the flow's show-hint stream on the main scheduler, so
 * view bindings update on the UI thread.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    partial class MainViewModel
    {
        /// <summary>
        /// Runs on every activation through setupOnboarding and replaces these command and hint
        /// properties each time. Before the first activation they are null.
        /// </summary>
        private void setupCalendarOnboarding(ISchedulerProvider schedulerProvider, IOnboardingService onboardingService, CompositeDisposable disposable)
        {
            SkipCalendarViewTabHint = ReactiveUI.ReactiveCommand.CreateFromTask(() => onboardingService.CalendarOnboarding.SkipStep(OnboardingElement.CalendarViewTab));
            DismissCalendarOnboarding = ReactiveUI.ReactiveCommand.CreateFromTask(() => onboardingService.CalendarOnboarding.DismissFlow());
            ShowCalendarViewTabHint = onboardingService.CalendarOnboarding.ShowCalendarTabHint
                .ObserveOn(schedulerProvider.MainScheduler);
        }

        private void setupPomodoroOnboarding(ISchedulerProvider schedulerProvider, IOnboardingService onboardingService, CompositeDisposable disposable)
        {
            SkipPomodoroViewTabHint = ReactiveUI.ReactiveCommand.CreateFromTask(() => onboardingService.PomodoroOnboarding.SkipStep(OnboardingElement.PomodoroViewTab));
            DismissPomodoroOnboarding = ReactiveUI.ReactiveCommand.CreateFromTask(() => onboardingService.PomodoroOnboarding.DismissFlow());
            ShowPomodoroViewTabHint = onboardingService.PomodoroOnboarding.ShowPomodoroViewTabHint
                .ObserveOn(schedulerProvider.MainScheduler);
        }

    }
}
