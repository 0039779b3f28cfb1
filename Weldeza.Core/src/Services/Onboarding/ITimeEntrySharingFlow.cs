/*
 * Sharing flow with a plus shortcut hint, told when the sharing dropdown opens.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface ITimeEntrySharingFlow : IOnboardingFlow
    {
        IObservable<bool> ShowPlusShortcutHint { get; }
        Task ReportTimeEntrySharingDropDownOpen();
    }
}
