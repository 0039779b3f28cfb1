/*
 * Turns the user's preferences into display strings for a duration picker: a fixed list of preset
 * lengths, and the selected date formatted with the preferred date format. The preferences stream
 * is built once in the constructor, and both subscriptions made on activation read from it. Those
 * subscriptions exist only while the view model is active and are disposed when it is deactivated.
 * Preset lists are pushed into a replay subject, and views read them through DurationPresets on
 * the main scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    public class DurationComboBoxViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        #region Private properties

        private readonly ISchedulerProvider schedulerProvider;

        private readonly IObservable<Preferences> preferences;

        /// <summary>
        /// Expression-bodied, so each read builds a new array of six lengths, from 15 minutes to 2
        /// hours.
        /// </summary>
        private TimeSpan[] presets => new[]
        {
            TimeSpan.FromMinutes(15),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromMinutes(45),
            TimeSpan.FromHours(1),
            TimeSpan.FromHours(1.5),
            TimeSpan.FromHours(2)
        };

        /// <summary>
        /// Unbounded replay: a late subscriber receives every list emitted so far, in order, not
        /// only the latest one.
        /// </summary>
        private readonly ReplaySubject<IEnumerable<string>> durationPresets =
            new ReplaySubject<IEnumerable<string>>();

        [Reactive]
        public DateTime SelectedDate { get; set; }

        [Reactive]
        public string FormattedSelectedDate { get; set; }

        #endregion

        public IObservable<IEnumerable<string>> DurationPresets { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public DurationComboBoxViewModel(
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider)
        {
            this.schedulerProvider = schedulerProvider;

            preferences = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute()
                .ShareReplay(1);

            DurationPresets = durationPresets.ObserveOn(schedulerProvider.MainScheduler);

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // WhenAnyValue emits the current date at once, so CombineLatest produces its first
            // string as soon as preferences emit, and again whenever either one changes.
            this.WhenAnyValue(vm => vm.SelectedDate)
                .CombineLatest(preferences, formatDateString)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(formattedDate => FormattedSelectedDate = formattedDate)
                .DisposeWith(disposable);

            preferences
                .Select(preferences => presets
                    .Select(preset => formatDurationString(preset, preferences)))
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(durationPresets)
                .DisposeWith(disposable);
        }

        private static string formatDurationString(TimeSpan duration, Preferences preferences)
        {
            return duration.ToFormattedString(preferences.DurationFormat);
        }

        private static string formatDateString(DateTime date, Preferences preferences)
        {
            return date.ToFormattedMonthDayString(preferences.DateFormat);
        }
    }
}
