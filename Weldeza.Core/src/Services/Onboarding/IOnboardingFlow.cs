/*
 * Base for each onboarding flow: dismiss the whole flow, skip the step of one element, and observe
 * the flow's state.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Services.Onboarding
{
    public interface IOnboardingFlow
    {
        Task<Unit> DismissFlow();
        Task<Unit> SkipStep(OnboardingElement element);
        IObservable<OnboardingFlowState> State { get; }
    }
}
