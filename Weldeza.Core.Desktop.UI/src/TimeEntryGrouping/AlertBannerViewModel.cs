/*
 * Drives a banner that warns about stopped time entries whose sync failed. On activation it
 * watches all time entries visible to the user and counts, on the main scheduler, those with a
 * duration and SyncFailed status. That count feeds two subscriptions: one turns it into an alert
 * type pushed into activeAlert, the other formats the message text. activeAlert in turn sets Type
 * and IsVisible, so the banner shows exactly when the count is non-zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class AlertBannerViewModel : ReactiveObject, IGroupViewModel, IActivatableViewModel, ILoadableViewModel
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Current alert, with null meaning no banner. As a BehaviorSubject it replays its latest
        /// value to each new subscriber, so updateViewModel runs at once on activation, and again
        /// with the last value after a reactivation.
        /// </summary>
        private readonly BehaviorSubject<AlertBannerType?> activeAlert = new BehaviorSubject<AlertBannerType?>(null);

        public ViewModelActivator Activator { get; }
        public bool IsExpanded { get; set; }
        public bool IsFocused { get; set; }
        [Reactive] public bool IsVisible { get; private set; } = false;
        [Reactive] public AlertBannerType? Type { get; private set; }
        [Reactive] public string NumberOfUnsyncedEntitiesThatNeedAttention { get; private set; } = "";

        public AlertBannerViewModel(
                IInteractorFactory interactorFactory,
                ISchedulerProvider schedulerProvider)
        {
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            Activator = new ViewModelActivator();

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            activeAlert.Subscribe(updateViewModel).DisposeWith(disposable);

            setUpUnsyncedTimeEntryAlert(disposable);
        }

        private void updateViewModel(AlertBannerType? type)
        {
            Type = type;

            IsVisible = type != null;
        }

        private void setUpUnsyncedTimeEntryAlert(CompositeDisposable disposable)
        {
            // Both subscriptions below start from this count. DistinctUntilChanged means equal
            // counts in a row, such as when an unrelated entry changes, update neither the alert
            // nor the text.
            var unsyncedTimeEntriesCountSequence =
                interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser()
                    .Execute()
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Select(getNumberOfStoppedUnsyncedTimeEntries)
                    .DistinctUntilChanged();

            unsyncedTimeEntriesCountSequence
                .DistinctUntilChanged()
                .Select(convertUnsyncedTimeEntriesCountToAlert)
                .Subscribe(activeAlert)
                .DisposeWith(disposable);

            unsyncedTimeEntriesCountSequence
                .Select(constructUnsyncedTimeEntriesErrorMessage)
                .Subscribe(text => NumberOfUnsyncedEntitiesThatNeedAttention = text)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Running entries have no Duration and are skipped. Example: three SyncFailed entries, one
        /// of them still running, give a count of 2.
        /// </summary>
        private static int getNumberOfStoppedUnsyncedTimeEntries(IEnumerable<TimeEntry> timeEntries)
            => timeEntries.Count(te => te.Duration.HasValue && te.SyncStatus == Shared.SyncStatus.SyncFailed);

        /// <summary>
        /// Zero hides the banner; any other count shows the unsynced-entries warning.
        /// </summary>
        private AlertBannerType? convertUnsyncedTimeEntriesCountToAlert(int unsyncedTimeEntriesCount)
            => unsyncedTimeEntriesCount == 0
                ? null
                : AlertBannerType.UnsyncedTimeEntriesWarning;

        private string constructUnsyncedTimeEntriesErrorMessage(int unsyncedTimeEntriesCount)
        {
            // Singular only for exactly 1: a count of 1 gives TimeEntrySingular, while 0 or 3 give
            // TimeEntryPlural. The text is still built for 0, though the banner is then hidden.
            var entityName = unsyncedTimeEntriesCount == 1
                ? Resources.TimeEntrySingular
                : Resources.TimeEntryPlural;
            return string.Format(Resources.NumberOfUnsyncedEntitiesThatNeedAttention, unsyncedTimeEntriesCount, entityName);
        }

        /// <summary>
        /// Equality ignores state: any AlertBannerViewModel equals any other, and never equals a
        /// group view model of another type.
        /// </summary>
        public bool Equals(IGroupViewModel other)
            => other is AlertBannerViewModel;
    }
}
