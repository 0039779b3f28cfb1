/*
 * Builds suggested time entries from calendar events that have already ended and fall into
 * untracked time. The constructor subscribes to the interactor streams. The default workspace id
 * and the user are copied into behavior subjects, and all six inputs are joined with
 * CombineLatest, so any change rebuilds the whole list and pushes it into the subject exposed as
 * TimeEntrySuggestions. Each rebuild keeps events that have ended, have no stored response, fit
 * inside a gap between entries, pass the prediction engine and match no dismissed slot. Dispose
 * ends every subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers
{
    public class CalendarTimeEntrySuggestionsProvider : ITimeEntrySuggestionsProvider
    {
        private readonly SuggestionsThresholds thresholds;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ITimeService timeService;

        public IObservable<IEnumerable<TimeEntrySuggestion>> TimeEntrySuggestions { get; }

        /// <summary>
        /// Seeded with an empty list so a new subscriber gets a value at once, before the first
        /// combined result arrives.
        /// </summary>
        private readonly BehaviorSubject<IEnumerable<TimeEntrySuggestion>> timeEntrySuggestions =
            new BehaviorSubject<IEnumerable<TimeEntrySuggestion>>(new List<TimeEntrySuggestion>());

        /// <summary>
        /// Seeded with null so CombineLatest is not held back by this source. Until a real id
        /// arrives, prepareSuggestions sees null and returns nothing.
        /// </summary>
        private readonly BehaviorSubject<long?> defaultWorkspaceId = new BehaviorSubject<long?>(null);
        private readonly BehaviorSubject<User> user = new BehaviorSubject<User>(null);
        private readonly CompositeDisposable disposable = new CompositeDisposable();

        public CalendarTimeEntrySuggestionsProvider(
            SuggestionsThresholds thresholds,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            ITimeService timeService)
        {
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));

            this.thresholds = thresholds;
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.timeService = timeService;

            // AsObservable hides the subject, so consumers can read suggestions but cannot push
            // values into it.
            TimeEntrySuggestions = timeEntrySuggestions.AsObservable();

            initializeObservables();
        }

        private void initializeObservables()
        {
            var isSuggestionsEnabled = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute()
                .Select(preferences => preferences.TimeEntryGhostSuggestionsEnabled);

            interactorFactory
                .Workspaces
                .ObserveDefaultWorkspaceId()
                .Execute()
                .Subscribe(id => defaultWorkspaceId.OnNext(id))
                .DisposedBy(disposable);

            interactorFactory
                .User
                .ObserveChanges()
                .Execute()
                .Subscribe(user)
                .DisposedBy(disposable);

            var timeEntries = interactorFactory
                .TimeEntries
                .ObserveAllTimeEntriesVisibleToUser(includeContext: false)
                .Execute();

            var externalCalendarEvents = interactorFactory
                .ExternalCalendar
                .ObserveExternalCalendarEvents()
                .Execute();

            var calendarTimeEntrySuggestionResponses = interactorFactory
                .TimeEntrySuggestions
                .ObserveCalendarTimeEntrySuggestionResponses()
                .Execute();

            // CombineLatest emits once every source has produced a value, then again on each later
            // change from any source. The results are observed on the background scheduler before
            // they reach the subject.
            timeEntries
                .CombineLatest(
                    externalCalendarEvents,
                    calendarTimeEntrySuggestionResponses,
                    isSuggestionsEnabled,
                    defaultWorkspaceId,
                    user,
                    prepareSuggestions)
                .ObserveOn(schedulerProvider.BackgroundScheduler)
                .Subscribe(timeEntrySuggestions)
                .DisposedBy(disposable);
        }

        private IEnumerable<TimeEntrySuggestion> prepareSuggestions(
            IEnumerable<TimeEntry> timeEntries,
            ImmutableList<IExternalCalendarEvent> events,
            ImmutableList<CalendarTimeEntrySuggestionResponse> suggestionResponses,
            bool suggestionsEnabled,
            long? workspaceId,
            User user)
        {
            // With suggestions disabled, no default workspace or no user yet, the result is an
            // empty array and no gaps or events are examined.
            if (!suggestionsEnabled || workspaceId == null || user == null)
                return Array.Empty<TimeEntrySuggestion>();

            var currentDateTime = timeService.CurrentDateTime;

            var gaps = getGaps(timeEntries);

            var unansweredEvents = events
                .Where(isPastEvent(currentDateTime))
                .Where(eventHasNoResponsesIn(suggestionResponses))
                .ToList();

            // The selector turns each gap and event into start/stop pairs for the fit test. OfType
            // then keeps only concrete ExternalCalendarEvent instances, because createSuggestion
            // needs that type.
            var eventsToSuggest = unansweredEvents
                .WhereCompletelyFitsAnyOf(gaps, (gap, calendarEvent) => (gap.Start, gap.Stop, calendarEvent.StartTime, calendarEvent.EndTime))
                .OfType<ExternalCalendarEvent>()
                .ToList();

            // The engine gets all entries, events and responses, not just the filtered events, and
            // then decides eligibility and the blueprint for each event.
            var planningEngine = new ExternalCalendarEventSuggestionPredictionEngine(thresholds, currentDateTime, timeEntries, events, suggestionResponses);

            return eventsToSuggest
                .Where(planningEngine.IsEligible)
                .Select(@event => createSuggestion(@event, planningEngine, workspaceId.Value, user))
                .Where(suggestion => suggestion != null)
                .Where(suggestion => !timeSlotDismissedByUserInThePast(suggestion, suggestionResponses))
                .ToList();
        }

        /// <summary>
        /// A slot counts as dismissed when any response has Accepted false with the same start and
        /// duration. Unlike eventHasNoResponsesIn, the title is not compared, so a different event
        /// in a dismissed slot is dropped too.
        /// </summary>
        private static bool timeSlotDismissedByUserInThePast(
            TimeEntrySuggestion suggestion,
            ImmutableList<CalendarTimeEntrySuggestionResponse> existingSuggestionResponses)
            => existingSuggestionResponses.Any(response =>
                response.Accepted == false
                && response.StartTime == suggestion.Start
                && response.Duration == suggestion.Duration);

        private TimeEntrySuggestion createSuggestion(
            ExternalCalendarEvent @event,
            ExternalCalendarEventSuggestionPredictionEngine engine,
            long? workspaceId,
            User user)
        {
            var blueprint = engine.GetTimeEntryBlueprint(@event);
            if (blueprint == null) return null;

            var description = blueprint.Description;
            var startTime = @event.StartTime;
            // Fractional seconds are truncated. For example, 09:00:00 to 09:30:45.7 gives 1845.
            var duration = (long)(@event.EndTime - @event.StartTime).TotalSeconds;
            // Non-null here because prepareSuggestions returns early when the id is null.
            var finalWorkspaceId = workspaceId.Value;
            var projectId = blueprint.ProjectId;
            var taskId = blueprint.TaskId;
            var tagIds = blueprint.TagsIds;
            var isBillable = blueprint.IsBillable;

            return new CalendarEventTimeEntrySuggestion(
                description,
                startTime,
                duration,
                finalWorkspaceId,
				null,
                user.ServerId.Value,
                isBillable,
                projectId,
                null,
                taskId,
                null,
                tagIds,
                null);
        }

        /// <summary>
        /// Strictly less than now, so an event ending exactly at the current time is not yet
        /// suggested.
        /// </summary>
        private static Func<IExternalCalendarEvent, bool> isPastEvent(DateTimeOffset currentDateTime) =>
            e => e.EndTime < currentDateTime;

        /// <summary>
        /// An event is hidden by any response, accepted or not, whose start, duration in seconds
        /// and title all match.
        /// </summary>
        private static Func<IExternalCalendarEvent, bool> eventHasNoResponsesIn(ImmutableList<CalendarTimeEntrySuggestionResponse> suggestionResponses) =>
            e => suggestionResponses.None(pastSuggestion =>
                pastSuggestion.StartTime == e.StartTime &&
                pastSuggestion.Duration == (e.EndTime - e.StartTime).TotalSeconds &&
                pastSuggestion.Title == e.Title);

        /// <summary>
        /// Sorts entries by start and tracks the furthest stop seen, so overlapping entries leave
        /// no false gap. For example, entries 9:00–10:00, 9:30–9:45 and 11:00–12:00 give
        /// MinValue–9:00, then 10:00–11:00 (9:30 is not after 10:00), then a tail of
        /// 12:00–MaxValue.
        /// </summary>
        private List<TimeGap> getGaps(IEnumerable<TimeEntry> timeEntries)
        {
            var gaps = new List<TimeGap>();

            var lastStop = DateTimeOffset.MinValue;
            var hasRunningEntries = false;
            foreach (var entry in timeEntries.OrderBy(e => e.Start))
            {
                // A running entry closes the walk with a gap up to its start. Later entries are
                // ignored and no open-ended tail is added.
                if (entry.IsRunning)
                {
                    gaps.Add(new TimeGap(lastStop, entry.Start));
                    hasRunningEntries = true;

                    break;
                }

                if (entry.Start > lastStop)
                    gaps.Add(new TimeGap(lastStop, entry.Start));

                // Non-running entries are expected to carry a duration in seconds.
                var entryStop = entry.Start.AddSeconds((double)entry.Duration.Value);
                if (entryStop > lastStop)
                    lastStop = entryStop;
            }

            // Without a running entry, the time after the last stop is open, so events there can
            // still fit.
            if (hasRunningEntries is false)
                gaps.Add(new TimeGap(lastStop, DateTimeOffset.MaxValue));

            return gaps;
        }

        /// <summary>
        /// Ends the interactor subscriptions. The subjects themselves are not completed.
        /// </summary>
        public void Dispose()
        {
            disposable.Dispose();
        }
    }
}
