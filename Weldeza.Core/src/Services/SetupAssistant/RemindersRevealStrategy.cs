/*
 * Decides whether the reminders setup item may be revealed: once no time entry has been running
 * for one continuous hour, it emits true.
 */
using System;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class RemindersRevealStrategy : ISetupItemRevealStrategy
    {
        public SetupAssistantItemType ItemType => SetupAssistantItemType.Reminders;

        public IObservable<bool> CanReveal { get; }

        public RemindersRevealStrategy(IInteractorFactory interactorFactory)
        {
            // While an entry is running, nothing is emitted. When none is running, a one-hour
            // timer starts, and Switch cancels it if an entry starts first. False is never
            // emitted, and the final DistinctUntilChanged lets true through at most once.
            CanReveal = interactorFactory.TimeEntries.ObserveRunningTimeEntry(false)
                .Execute()
                .Select(te => te is not null)
                .DistinctUntilChanged()
                .Select(isRunning => isRunning
                    ? Observable.Never<bool>()
                    : Observable.Timer(TimeSpan.FromHours(1)).Select(_ => true))
                .Switch()
                .DistinctUntilChanged();
        }
    }
}
