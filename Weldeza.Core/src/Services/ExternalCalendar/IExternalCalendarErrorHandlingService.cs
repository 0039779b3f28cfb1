/*
 * Declares a way to report external calendar pull failures and an observable of them. Both use a
 * nullable failure.
 */
using System;

namespace Weldeza.Core.Services.ExternalCalendar
{
    public interface IExternalCalendarErrorHandlingService
    {
        IObservable<ExternalCalendarPullFailure?> PullFailureReceived { get; }
        
        void ReportPullFailure(ExternalCalendarPullFailure? failure);
    }
}
