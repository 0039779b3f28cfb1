/*
 * First-steps onboarding flow with one hint observable each for description, start, project, tags,
 * billable, stop and list view. The UI calls its Report methods when the user enters a
 * description, starts an entry, picks a project, closes tags, clicks billable, stops, or opens the
 * edit dialog.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services.Onboarding
{
    public interface IBasicOnboardingFlow : IOnboardingFlow
    {
        IObservable<bool> ShowDescriptionHint { get; }
        IObservable<bool> ShowStartButtonHint { get; }
        IObservable<bool> ShowProjectButtonHint { get; }
        IObservable<bool> ShowTagsButtonHint { get; }
        IObservable<bool> ShowBillableButtonHint { get; }
        IObservable<bool> ShowStopButtonHint { get; }
        IObservable<bool> ShowListViewHint { get; }
        
        Task ReportDescriptionEntered();
        Task ReportTimeEntryStarted();
        Task ReportProjectSelected();
        Task ReportTagsDropdownClosed();
        Task ReportBillableButtonClicked();
        Task ReportStopButtonClicked();
        Task ReportTimeEntryEditDialogOpened();
    }
}
