/*
 * Calendar onboarding flow with hints for the calendar tab, the external calendar and timeline
 * activity. Only the tab-opened report is asynchronous, and the settings report takes a bool
 * state.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface ICalendarOnboardingFlow : IOnboardingFlow
    {
        IObservable<bool> ShowCalendarTabHint { get; }
        IObservable<bool> ShowExternalCalendarHint { get; }
        IObservable<bool> ShowTimelineActivityHint { get; }

        Task ReportCalendarTabOpened();
        void ReportTimeEntryEditDialogOpened();
        void ReportTimeEntryEditDialogClosed();
        void ReportCalendarSettingsOpenedOrClosed(bool state);
    }
}
