/*
 * Holds the latest external calendar pull failure and broadcasts each report. Because the subject
 * starts at null, new subscribers immediately receive the most recent value, and reporting null
 * clears it.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Weldeza.Core.Services.ExternalCalendar
{
    public class ExternalCalendarErrorHandlingService : IExternalCalendarErrorHandlingService
    {
        public IObservable<ExternalCalendarPullFailure?> PullFailureReceived { get; }

        private readonly BehaviorSubject<ExternalCalendarPullFailure?> pullFailureSubject = new BehaviorSubject<ExternalCalendarPullFailure?>(null);

        public ExternalCalendarErrorHandlingService()
        {
            PullFailureReceived = pullFailureSubject.AsObservable();
        }

        public void ReportPullFailure(ExternalCalendarPullFailure? failure)
        {
            pullFailureSubject.OnNext(failure);
        }
    }
}
