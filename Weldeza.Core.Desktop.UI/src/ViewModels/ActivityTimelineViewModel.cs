/*
 * Builds the positioned blocks of a day's activity timeline from recorded timeline events, and
 * offers a command that turns one block into a time entry. While the view model is active, it
 * combines the selected date, the visible time entries, the recording preference, the timeline
 * settings and each recorded event. When recording is on, each new combination fetches that day's
 * events and groups them either dynamically around time entries or into fixed intervals, and a
 * newer combination discards the fetch still pending. The clusters are paired with the hour
 * height, turned into pixel offsets and heights, and diffed into a source list that is bound to
 * Chunks on the main scheduler. Time format, duration format and the default workspace id are kept
 * in subjects, so chunk building and the copy command can read them without waiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.TimelineActivity;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class ActivityTimelineViewModel : ReactiveObject, IActivatableViewModel, ILoadableViewModel<ActivityTimelineViewModel.Input>
    {
        /// <summary>
        /// HourHeight sets the pixel scale of the blocks, SelectedDate picks the day, and the
        /// action is called after a chunk has been copied into a time entry.
        /// </summary>
        public record Input(
            IObservable<double> HourHeight,
            IObservable<DateTime> SelectedDate,
            Action<EditTimeEntryDialogViewModelInput> OpenEditDialogCommand);
        
        /// <summary>
        /// Assigned only by the Bind call made during activation, so Chunks is null until the view
        /// model is first activated.
        /// </summary>
        private ReadOnlyObservableCollection<TimelineChunk> chunks;
        
        public ReadOnlyObservableCollection<TimelineChunk> Chunks => chunks;
        
        public ViewModelActivator Activator { get; } = new();
        public ReactiveCommand<TimelineChunk, Unit> CopyAsTimeEntryCommand { get; }
        
        private readonly Action<EditTimeEntryDialogViewModelInput> openEditDialogCommand;

        /// <summary>
        /// Links the fetch pipeline to chunk layout. A plain Subject keeps no last value, so chunk
        /// layout sees only clusters produced after it subscribes.
        /// </summary>
        private readonly Subject<List<TimelineEventsCluster>> clusteredTimelineData = new();

        private readonly IInteractorFactory interactorFactory;
        private readonly ITimelineGroupingService timelineGroupingService;
        private readonly ITimeService timeService;
        /// <summary>
        /// The defaults let getTimelineChunk read Value before any preference has arrived.
        /// </summary>
        private readonly BehaviorSubject<DurationFormat> durationFormat = new(DurationFormat.Improved);
        private readonly BehaviorSubject<TimeFormat> timeFormat = new(TimeFormat.TwentyFourHoursFormat);
        /// <summary>
        /// Keeps the latest default workspace id, so the Take(1) in createTimeEntry completes at
        /// once if an id has already arrived, and otherwise waits for the first one.
        /// </summary>
        private readonly ReplaySubject<long> defaultWorkspaceId = new(1);
        private readonly IObservable<Preferences> preferences;

        public ActivityTimelineViewModel(
            ISchedulerProvider schedulerProvider,
            IInteractorFactory interactorFactory,
            ITimelineGroupingService timelineGroupingService,
            ITimelineRecordingService timelineRecordingService,
            ITimeService timeService,
            Input input)
        {
            this.interactorFactory = interactorFactory;
            this.timelineGroupingService = timelineGroupingService;
            this.timeService = timeService;
            openEditDialogCommand = input.OpenEditDialogCommand;

            CopyAsTimeEntryCommand = ReactiveCommand.CreateFromTask<TimelineChunk>(createTimeEntry);

            // ShareReplay(1) lets the several preference subscriptions share one source and get
            // the current value when they subscribe.
            preferences = interactorFactory.Preferences.ObserveChanges().Execute()
                .ShareReplay(1);
            var recordActivity = preferences.Select(p => p.RecordTimeline).DistinctUntilChanged();

            var visibleTimeEntries = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .DistinctUntilChanged();

            // CombineLatest below emits only after every input, including this event stream, has
            // produced a value.
            var timelineEventRecorded = timelineRecordingService.EventRecorded.StartImmediately();
            var selectedDate = input.SelectedDate.DistinctUntilChanged();

            this.WhenActivated((CompositeDisposable _) =>
            {
                preferences
                    .Select(p => p.TimeOfDayFormat)
                    .Subscribe(timeFormat)
                    .DisposedBy(_);
                preferences
                    .Select(p => p.DurationFormat)
                    .Subscribe(durationFormat)
                    .DisposedBy(_);
                interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute()
                    .Subscribe(defaultWorkspaceId.OnNext)
                    .DisposedBy(_);

                // Every recorded event re-runs the grouping for the current date. While recording
                // is off, nothing is emitted and the last clusters stay in place. Switch drops the
                // result of a fetch that a newer combination has replaced.
                Observable.CombineLatest(
                        selectedDate,
                        visibleTimeEntries,
                        recordActivity,
                        preferences.Select(p => p.ActivityTimelineSettings),
                        timelineEventRecorded.SelectUnit(),
                        (date, entries, record, timelineSettings, _) => (date, entries, record, timelineSettings)
                    )
                    .Where(tuple => tuple.record)
                    .Select(tuple
                        => Observable.FromAsync(() => getClusters(tuple)))
                    .Switch()
                    .Subscribe(clusteredTimelineData)
                    .DisposedBy(_);

                // A new list is created on each activation. EditDiff applies only the differences
                // between the new chunk list and the current items.
                var sourceList = new SourceList<TimelineChunk>();
                sourceList.Connect().ObserveOn(schedulerProvider.MainScheduler)
                    .Bind(out this.chunks).Subscribe()
                    .DisposedBy(_);

                Observable
                    .CombineLatest(clusteredTimelineData, input.HourHeight, (clusters, hourHeight) => (clusters, hourHeight))
                    .Select(tuple => distributeIntoChunks(tuple.clusters, tuple.hourHeight))
                    .Subscribe(chunks =>
                    {
                        sourceList.EditDiff(chunks);
                    })
                    .DisposedBy(_);
            });
        }

        /// <summary>
        /// The settings element of the tuple has no name, so it is read as Item4. The entries
        /// element is used only for dynamic grouping.
        /// </summary>
        private async Task<List<TimelineEventsCluster>> getClusters((DateTime date, IEnumerable<TimeEntry> entries, bool record, ActivityTimelineSettings) tuple)
        {
            var timelineData = await getSelectedDateTimelineEvents(tuple.date);

            List<TimelineEventsCluster> clusters;
            if (tuple.Item4.GroupingMethod == ActivityTimelineGroupingMethod.Dynamic)
                clusters = await getDynamicClusters(tuple.date, timelineData, tuple.entries);
            else
                clusters = await getFixedIntervalClusters(tuple.date, timelineData, tuple.Item4.GroupingInterval);

            return clusters;

        }
        
        private Task<List<TimelineEventsCluster>> getFixedIntervalClusters(DateTime selectedDate, List<TimelineEvent> timelineData, ActivityTimelineGroupingInterval interval)
            => timelineGroupingService.FixedClustering(selectedDate, timelineData, interval);

        private Task<List<TimelineEventsCluster>> getDynamicClusters(DateTimeOffset selectedDate, List<TimelineEvent> timelineData, IEnumerable<TimeEntry> timeEntries)
        {
            var selectedDateEntries = getSelectedDateTimeEntries(selectedDate, timeEntries);
            return timelineGroupingService.DynamicClustering(selectedDateEntries, timelineData, selectedDate, timeService.CurrentDateTime);
        }

        /// <summary>
        /// Keeps entries that overlap the selected local day: they stop at or after its start and
        /// start before the next day begins. A running entry is measured up to the current time.
        /// For example, an entry from 23:30 the previous day to 00:15 is kept.
        /// </summary>
        private List<TimeEntry> getSelectedDateTimeEntries(DateTimeOffset selectedDate, IEnumerable<TimeEntry> timeEntries)
            => timeEntries.Where(timeEntry =>
                    timeEntry.StopTimeOrNow(() => timeService.CurrentDateTime).ToLocalTime() >= selectedDate &&
                    timeEntry.Start.ToLocalTime() < selectedDate.AddDays(1))
                .ToList();

        /// <summary>
        /// Date drops the time part, so events are requested for the whole calendar day.
        /// </summary>
        private async Task<List<TimelineEvent>> getSelectedDateTimelineEvents(DateTimeOffset selectedDate)
        {
            var events = await interactorFactory
                .TimelineEvents
                .Get(selectedDate.Date)
                .Execute();

            return events.ToList();
        }

        /// <summary>
        /// Each cluster maps to exactly one chunk, in cluster order.
        /// </summary>
        private ImmutableList<TimelineChunk> distributeIntoChunks(IEnumerable<TimelineEventsCluster> clusters, double hourHeight)
            => clusters.Select(cluster => getTimelineChunk(cluster, hourHeight)).ToImmutableList();

        private TimelineChunk getTimelineChunk(TimelineEventsCluster cluster, double hourHeight)
        {
            int top, height;
            top = TimeToHeightConversion.GetHeight(cluster.Start.ToLocalTime().TimeOfDay, hourHeight);
            height = TimeToHeightConversion.GetHeight(cluster.TotalDuration, hourHeight);

            // Blocks shorter than 8 pixels are made 8 pixels tall and stay centred on their
            // original spot. For example, a height of 3 gives 5 extra pixels, top moves up by 5/2
            // = 2 through integer division, and top is clamped at 0 so the block cannot go above
            // the top of the day.
            if (height < 8)
            {
                int addToHeight = 8 - height;
                top -= addToHeight / 2;
                top = Math.Max(0, top);
                height = 8;
            }

            return new TimelineChunk(
                CopyAsTimeEntryCommand,
                height,
                top,
                cluster.Type,
                cluster.Start,
                cluster.End,
                cluster.TotalDuration,
                cluster.Duration,
                cluster.Events.GroupBy(@event => @event.Filename, selectFilenameGroup),
                timeFormat.Value,
                durationFormat.Value,
                cluster.GroupingMethod);
        }

        private TimelineChunkFilenameGroup selectFilenameGroup(string filename, IEnumerable<TimelineEvent> events)
            => new(filename, events.GroupBy(@event => @event.Title, selectTitleGroup));

        private TimelineChunkTitleGroup selectTitleGroup(string title, IEnumerable<TimelineEvent> events)
            => new(title, events.Sum(@event => @event.Duration));

        private async Task createTimeEntry(TimelineChunk chunk)
        {
            // Waits for the first default workspace id if none has arrived yet.
            var workspaceId = await defaultWorkspaceId.Take(1);

            // The entry gets an empty description, the chunk's start and the chunk's total
            // duration, not its Duration.
            var timeEntry = await interactorFactory.TimeEntries.Create(
                CreateTimeEntryDto.From(
                    workspaceId,
                    "",
                    chunk.Start,
                    false,
                    duration: chunk.TotalDuration
                ),
                TimeEntryStartOrigin.TimelineActivityPopup
            ).Execute();

            // The dialog is opened on the new entry alone, with the description element as the
            // target.
            var openEditDialogCommandInput = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                new[] { timeEntry.Id },
                true,
                EditTimeEntryUiElement.Description);

            openEditDialogCommand(openEditDialogCommandInput);
        }
    }
}
