/*
 * Flow that says whether to show the shortcuts onboarding and is told when it closes.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface IShortcutsFeaturesVisibilityFlow : IOnboardingFlow
    {
        IObservable<bool> ShowShortcutsOnboarding { get; }
        Task ReportShortcutsOnboardingClosed();
    }
}
