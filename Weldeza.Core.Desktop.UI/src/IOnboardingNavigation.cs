/*
 * Sends the user to onboarding, or moves on if onboarding is not needed.
 */
using System.Threading.Tasks;

namespace Weldeza.Core.Desktop.UI
{
    public interface IOnboardingNavigation
    {
        Task NavigateToOnboardingOrProceed();
    }
}
