/*
 * Pomodoro onboarding flow with a view tab hint. It is told when the edit dialog opens or closes
 * and, asynchronously, when the tab opens.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface IPomodoroOnboardingFlow : IOnboardingFlow
    {
        IObservable<bool> ShowPomodoroViewTabHint { get; }

        void ReportTimeEntryEditDialogOpened();
        void ReportTimeEntryEditDialogClosed();
        Task ReportPomodoroViewTabOpened();
    }
}
