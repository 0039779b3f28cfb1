/*
 * Declares interactors that skip one onboarding step or dismiss the flow for a given step.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Interactors
{
    public interface IUserOnboardingInteractorFactory
    {
        IInteractor<Task> SkipStep(OnboardingStep step);
        IInteractor<Task> DismissFlowFor(OnboardingStep step);
    }
}
