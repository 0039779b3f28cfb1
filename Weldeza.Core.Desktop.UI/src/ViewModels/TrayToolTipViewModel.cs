/*
 * Supplies the tray tooltip with four streams: the running entry, whether one is running, its
 * elapsed time, and today's total. They are built once in the constructor from interactor
 * observations. The two duration strings are recomputed on a one-second background tick and
 * formatted with the user's duration preference. All four are delivered on the main scheduler for
 * binding.
 */
using System;
using System.Reactive;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TrayToolTipViewModel : ReactiveObject, ILoadableViewModel
    {
        public IObservable<TimeEntry> RunningTimeEntry { get; }
        public IObservable<string> RunningTimeEntryDuration { get; }
        public IObservable<bool> IsRunning { get; }
        public IObservable<string> TotalTimeTrackedToday { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public TrayToolTipViewModel(
            ITimeService timeService,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider)
        {
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));

            // Combined into both formatted streams below. Because they use CombineLatest, neither
            // formatted stream emits until a preferences value has arrived.
            var preferences = interactorFactory.Preferences.ObserveChanges().Execute()
                .ShareReplay(1);

            var runningEntry = interactorFactory
                .TimeEntries
                .ObserveRunningTimeEntry()
                .Execute();

            // A null running entry means nothing is running, so it maps to false.
            IsRunning = runningEntry
                .Select(rte => rte != null)
                .ObserveOn(schedulerProvider.MainScheduler);

            RunningTimeEntry = runningEntry
                .ObserveOn(schedulerProvider.MainScheduler);

            // Nulls are dropped, so a duration is only computed for a running entry. Elapsed time
            // is now minus Start: an entry started at 10:00:00, seen at 10:05:30, gives 5 minutes
            // 30 seconds before formatting.
            RunningTimeEntryDuration = runningEntry
                .WhereNotNull()
                .ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.BackgroundScheduler)
                .Select(te => timeService.CurrentDateTime - te.Start)
                .CombineLatest(preferences, (duration, preferences) =>
                    duration.ToFormattedString(preferences.DurationFormat))
                .ObserveOn(schedulerProvider.MainScheduler);

            // Where is deferred, so the "started today" filter runs again each time Sum enumerates
            // on a tick. Entries are compared by their local start date, so an entry started
            // before midnight is not counted. A stopped entry adds its stored duration, and one
            // without a duration adds now minus Start. Example: stopped entries of 1h and 30m plus
            // one running for 20m give 1h50m.
            TotalTimeTrackedToday = interactorFactory
                .TimeEntries
                .ObserveAllTimeEntriesVisibleToUser()
                .Execute()
                .Select(entries => entries.Where(te => te.Start.LocalDateTime.Date == timeService.CurrentDateTime.LocalDateTime.Date))
                .ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.BackgroundScheduler) //used to update time the menu is opened
                .Select(timeEntriesForDate => timeEntriesForDate.Sum(timeEntry => timeEntry.TimeSpanDuration() ?? timeService.CurrentDateTime - timeEntry.Start))
                .CombineLatest(preferences, (totalDuration, preferences) => totalDuration.ToFormattedString(preferences.DurationFormat))
                .ObserveOn(schedulerProvider.MainScheduler);
        }
    }
}
