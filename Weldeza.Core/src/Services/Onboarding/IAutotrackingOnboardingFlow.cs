/*
 * Onboarding flow with an auto track button hint and a report of the auto track dialog opening.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface IAutotrackingOnboardingFlow : IOnboardingFlow
    {
        IObservable<bool> ShowAutoTrackButtonHint { get; }
        
        Task ReportAutoTrackDialogOpen();
    }
}
