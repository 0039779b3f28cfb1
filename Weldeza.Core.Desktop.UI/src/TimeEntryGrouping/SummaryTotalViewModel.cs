/*
 * Builds the today and week summary totals, overall and billable, for the time entry list, and
 * keeps them live while the view model is activated. On activation it subscribes to preferences,
 * the running entry, the user and the time entries visible to the user. The entries stream is
 * re-emitted every second on the background scheduler, so that running entries keep counting. It
 * is then filtered by day or week, summed, formatted with the preferred duration format and set on
 * the main scheduler. The Hide and SwitchMode commands only write preferences; the visibility and
 * mode come back through the preferences subscription. Every subscription is tied to the
 * activation's disposable.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq;
using Weldeza.Core.Analytics;
using System.Reactive;
using System.Reactive.Linq;
using Weldeza.Shared;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels.Base;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class SummaryTotalViewModel : ReactiveObject, IGroupViewModel, IFocusableListItemViewModel, ILoadableViewModel, IActivatableViewModel
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ITimeService timeService;
        private readonly ISchedulerProvider schedulerProvider;

        [Reactive]
        public string TodayTotal { get; set; }

        [Reactive]
        public string WeekTotal { get; set; }

        [Reactive]
        public string TodayBillable { get; set; }

        [Reactive]
        public string WeekBillable { get; set; }

        [Reactive]
        public SummaryTotalMode SummaryTotalMode { get; set; }

        [Reactive]
        public bool IsRunning { get; set; }

        [Reactive]
        public bool IsVisible { get; set; }

        public ReactiveCommand<Unit, Unit> Hide { get; }

        public ReactiveCommand<SummaryTotalMode, Unit> SwitchMode { get; }

        public ReactiveCommand<ExternalLinkElement, string> ViewReports { get; }

        public bool IsExpanded { get; set; }

        public bool IsFocused { get; set; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public SummaryTotalViewModel(IInteractorFactory interactorFactory,
                                     ITimeService timeService,
                                     ISchedulerProvider schedulerProvider)
        {
            this.interactorFactory = interactorFactory;
            this.timeService = timeService;
            this.schedulerProvider = schedulerProvider;

            Hide = ReactiveCommand.Create(hide);

            SwitchMode = ReactiveCommand.Create<SummaryTotalMode>(switchMode);

            ViewReports = ReactiveCommand.CreateFromTask<ExternalLinkElement, string>(viewReports);

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // One preferences stream feeds the visibility, the mode and the formatting step of all
            // four totals, so a change to the duration format re-renders every total.
            var preferencesObservable = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute();

            var preferencesIsVisible = preferencesObservable
                .Select(p => p.IsSummaryTotalViewVisible)
                .DistinctUntilChanged();

            // IsVisible is set only by this subscription; Hide writes the preference, and the new
            // value arrives here.
            preferencesIsVisible
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(isVisible => IsVisible = isVisible)
                .DisposeWith(disposable);

            // True while a running time entry exists; DistinctUntilChanged stops repeated null or
            // non-null emissions from re-raising IsRunning.
            interactorFactory
                .TimeEntries
                .ObserveRunningTimeEntry(false)
                .Execute()
                .Select(te => te != null)
                .DistinctUntilChanged()
                .Subscribe(isRunning => IsRunning = isRunning)
                .DisposeWith(disposable);

            preferencesObservable
                .Select(p => p.SummaryTotalMode)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(summaryTotalMode => SummaryTotalMode = summaryTotalMode)
                .DisposeWith(disposable);

            // Re-emitting the latest entries once a second lets a total that includes a running
            // entry advance without any data change; the result is then combined with the
            // visibility stream.
            var oneSecondEntriesObservable = interactorFactory
                .TimeEntries
                .ObserveAllTimeEntriesVisibleToUser(false)
                .Execute()
                .ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.BackgroundScheduler)
                .CombineLatestWhere(preferencesIsVisible);

            // Falls back to Monday when no user is available, and DistinctUntilChanged stops
            // unrelated user edits from recomputing the week totals.
            var beginningOfWeekObservable = interactorFactory
                .User
                .ObserveChanges()
                .Execute()
                .Select(user => user?.BeginningOfWeek ?? DayOfWeek.Monday)
                .DistinctUntilChanged();

            // Each total re-formats when either the summed duration or the preferences change,
            // because CombineLatest emits on both sides.
            oneSecondEntriesObservable
                .Select(entries => entries.Where(isTodayEntry))
                .Select(totalDuration)
                .CombineLatest(preferencesObservable, formatDuration)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(todayTotal => TodayTotal = todayTotal)
                .DisposeWith(disposable);

            // Week filtering needs the user's first day of the week, so the entries are combined
            // with it before summing; a changed start day recomputes the total without waiting for
            // the next tick.
            oneSecondEntriesObservable
                .CombineLatest(beginningOfWeekObservable, getWeekEntries)
                .Select(totalDuration)
                .CombineLatest(preferencesObservable, formatDuration)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(weekTotal => WeekTotal = weekTotal)
                .DisposeWith(disposable);

            oneSecondEntriesObservable
                .Select(entries => entries.Where(isTodayBillableEntry))
                .Select(totalDuration)
                .CombineLatest(preferencesObservable, formatDuration)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(todayBillable => TodayBillable = todayBillable)
                .DisposeWith(disposable);

            oneSecondEntriesObservable
                .CombineLatest(beginningOfWeekObservable, getWeekBillableEntries)
                .Select(totalDuration)
                .CombineLatest(preferencesObservable, formatDuration)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(weekBillable => WeekBillable = weekBillable)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Persists the hidden state; the view updates once ObserveChanges reports the new
        /// preference while the view model is activated.
        /// </summary>
        private void hide()
        {
            interactorFactory
                .Preferences
                .Update(new EditPreferencesDto { IsSummaryTotalViewVisible = false })
                .Execute();
        }

        private void switchMode(SummaryTotalMode mode)
        {
            interactorFactory
                .Preferences
                .Update(new EditPreferencesDto { SummaryTotalMode = mode })
                .Execute();
        }

        /// <summary>
        /// The command's result is the authenticated reports link the interactor produces for the
        /// given link element.
        /// </summary>
        private async Task<string> viewReports(ExternalLinkElement externalLinkElement)
        {
            return await interactorFactory.Misc.GetAuthenticatedReportsLink(externalLinkElement).Execute();
        }

        /// <summary>
        /// Compares only the local calendar dates of the start, so an entry started at 23:30
        /// yesterday and still running adds nothing to today.
        /// </summary>
        private bool isTodayEntry(TimeEntry timeEntry)
            => timeEntry.Start.LocalDateTime.Date == timeService.CurrentDateTime.LocalDateTime.Date;

        private bool isTodayBillableEntry(TimeEntry timeEntry)
            => isTodayEntry(timeEntry) && timeEntry.IsBillable;

        /// <summary>
        /// Passes today's local date and the user's first weekday to IsInWeekOf to test the entry's
        /// local start time.
        /// </summary>
        private bool isWeekEntry(TimeEntry timeEntry, DayOfWeek beginningOfWeek)
            => timeEntry.Start.LocalDateTime.IsInWeekOf(timeService.CurrentDateTime.LocalDateTime.Date, beginningOfWeek);

        private bool isWeekBillableEntry(TimeEntry timeEntry, DayOfWeek beginningOfWeek)
            => isWeekEntry(timeEntry, beginningOfWeek) && timeEntry.IsBillable;

        private IEnumerable<TimeEntry> getWeekEntries(IEnumerable<TimeEntry> timeEntries, DayOfWeek beginningOfWeek)
            => timeEntries.Where(te => isWeekEntry(te, beginningOfWeek));

        private IEnumerable<TimeEntry> getWeekBillableEntries(IEnumerable<TimeEntry> timeEntries, DayOfWeek beginningOfWeek)
            => timeEntries.Where(te => isWeekBillableEntry(te, beginningOfWeek));

        /// <summary>
        /// An entry whose TimeSpanDuration is null counts the time from its start until now:
        /// started at 09:00 with the clock at 09:30, it adds 30 minutes, and one second later 30
        /// minutes 1 second.
        /// </summary>
        private TimeSpan totalDuration(IEnumerable<TimeEntry> timeEntries)
            => timeEntries.Sum(timeEntry => timeEntry.TimeSpanDuration() ?? timeService.CurrentDateTime - timeEntry.Start);

        private string formatDuration(TimeSpan duration, Preferences preferences)
            => duration.ToFormattedString(preferences.DurationFormat);

        /// <summary>
        /// Any two summary total view models compare equal, so equality ignores every total and the
        /// mode.
        /// </summary>
        public bool Equals(IGroupViewModel other) => other is SummaryTotalViewModel;
    }
}
