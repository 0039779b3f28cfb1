/*
 * Builds per-title statistics once, at construction, from ended calendar events and stopped time
 * entries. It then answers whether a new event with the same title should get a time entry
 * suggestion, and which blueprint to suggest. Each ended event is matched against entries whose
 * start and duration fall within five minutes of the event's. The resulting blueprints are grouped
 * by event title, and the most common blueprint is stored with its consistency, probability, case
 * count and past acceptance rate. IsEligible and GetTimeEntryBlueprint only read that stored data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers
{
    public class ExternalCalendarEventSuggestionPredictionEngine
    {
        private readonly SuggestionsThresholds thresholds;
        private readonly DateTimeOffset currentDateTime;
        private readonly IEnumerable<TimeEntry> timeEntries;
        private readonly IEnumerable<IExternalCalendarEvent> events;
        private readonly ImmutableList<CalendarTimeEntrySuggestionResponse> suggestionResponses;

        /// <summary>
        /// Keyed by event title with the default string comparer, so titles must match exactly, and
        /// all events sharing a title share one entry.
        /// </summary>
        private readonly Dictionary<string, PredictionData> predictionData = new Dictionary<string, PredictionData>();

        public ExternalCalendarEventSuggestionPredictionEngine(SuggestionsThresholds thresholds,
                                                               DateTimeOffset currentDateTime,
                                                               IEnumerable<TimeEntry> timeEntries,
                                                               IEnumerable<IExternalCalendarEvent> events,
                                                               ImmutableList<CalendarTimeEntrySuggestionResponse> suggestionResponses)
        {
            this.thresholds = thresholds;
            this.currentDateTime = currentDateTime;
            this.timeEntries = timeEntries;
            this.events = events;
            this.suggestionResponses = suggestionResponses;

            // Runs last because it reads every field assigned above.
            prepareEventPredictionData();
        }

        private void prepareEventPredictionData()
        {
            // The same tolerance bounds both the start-time difference and the duration
            // difference.
            var timeTolerance = TimeSpan.FromMinutes(5);

            var eligibleTimeEntries = getStoppedTimeEntriesSinceDateLimit();
            // Events ending at or after currentDateTime are left out.
            var endedEvents = events.Where(e => e.EndTime < currentDateTime);

            // Each ended event yields one pair per matching entry, or a single pair with a null
            // blueprint when none matches, so nulls record occurrences that were not converted.
            // For example, three events titled the same, two matched and one not, give [A, A,
            // null].
            var blueprintsByEventTitle = endedEvents
                .SelectMany(@event => timeEntriesMatchingEvent(@event, eligibleTimeEntries, timeTolerance))
                .GroupBy(pair => pair.Event.Title)
                .ToDictionary(g => g.Key, g => g.Select(pair => pair.Blueprint).ToList());

            foreach (var (eventTitle, timeEntryBlueprints) in blueprintsByEventTitle)
            {
                // Runs before any counting, so NumOfCases and the two ratios below all see the
                // list after this removal.
                skipOneNonExistingEventMatch(timeEntryBlueprints);

                // Equal blueprints are grouped by the blueprint's own equality and the null group
                // is discarded. When nothing is left, the ?. leaves mostCommonBlueprint null.
                var mostCommonBlueprint = timeEntryBlueprints
                    .GroupBy(blueprint => blueprint, (blueprint, items) => new BlueprintCount(blueprint, items.Count()))
                    .Where(item => item.Blueprint != null)
                    .MaxBy(item => item.Count)
                    ?.Blueprint;

                var pastSuccessRate = getPastResponseSuccessRate(suggestionResponses, eventTitle);

                // Consistency is measured over the non-null blueprints only, while probability is
                // measured over the whole list, including any nulls left after the skip.
                var pd = new PredictionData(
                    mostCommonBlueprint,
                    getConversionConsistency(timeEntryBlueprints.Where(te => te != null), mostCommonBlueprint),
                    getConversionProbability(timeEntryBlueprints),
                    timeEntryBlueprints.Count,
                    pastSuccessRate);
                // Cannot collide, since the keys come from the ToDictionary above.
                predictionData.Add(eventTitle, pd);
            }
        }

        private IEnumerable<TimeEntry> getStoppedTimeEntriesSinceDateLimit()
        {
            // Entries starting exactly at the limit are included.
            var dateLimit = currentDateTime.AddDays(-thresholds.MaxDaysBack);
            return timeEntries
                .Where(te => !te.IsRunning)
                .Where(te => te.Start >= dateLimit);
        }

        private IEnumerable<EventWithMatchingTimeEntryBlueprint> timeEntriesMatchingEvent(
            IExternalCalendarEvent @event,
            IEnumerable<TimeEntry> eligibleTimeEntries,
            TimeSpan timeTolerance
            )
        {
            // This query is not materialized, so Any and Select each enumerate eligibleTimeEntries
            // again.
            var eventsCloseToTimeEntry = eligibleTimeEntries
                .Where(te => isCloseEnough(te, @event, timeTolerance));

            if (!eventsCloseToTimeEntry.Any())
                return new[] { new EventWithMatchingTimeEntryBlueprint(@event, null) };

            return eventsCloseToTimeEntry.Select(te => new EventWithMatchingTimeEntryBlueprint(@event, new TimeEntryBlueprint(te)));
        }

        private bool isCloseEnough(TimeEntry timeEntry, IExternalCalendarEvent @event, TimeSpan tolerance)
        {
            // An entry without a Duration never matches. For example, a 30-minute event at 9:00
            // matches an entry starting at 9:04 and lasting 1620 s, because 1800 lies in
            // 1320–1920.
            return timeEntry.Start.IsWithinTolerance(@event.StartTime, tolerance)
                   && timeEntry.Duration.HasValue
                   && getEventDuration(@event).IsInRange(timeEntry.Duration.Value - tolerance.TotalSeconds, timeEntry.Duration.Value + tolerance.TotalSeconds);
        }

        private double getEventDuration(IExternalCalendarEvent @event)
            => (@event.EndTime - @event.StartTime).TotalSeconds;

        private void skipOneNonExistingEventMatch(List<TimeEntryBlueprint> blueprints)
            => blueprints.RemoveFirstWhere(b => b == null);

        private static float getConversionConsistency(IEnumerable<TimeEntryBlueprint> timeEntryBlueprints, TimeEntryBlueprint mostCommonBlueprint)
            => timeEntryBlueprints.Any() && mostCommonBlueprint != null
                ? timeEntryBlueprints.Ratio(b => b.Equals(mostCommonBlueprint))
                : 0;

        private static float getConversionProbability(IEnumerable<TimeEntryBlueprint> timeEntries)
            => timeEntries.Any()
                ? timeEntries.Ratio(te => te != null)
                : 0;

        /// <summary>
        /// Returns null when there are fewer responses than MinimalNumberOfCasesForPastSuccessRate,
        /// which includes zero and so avoids dividing by zero. For example, 4 accepted out of 5
        /// gives 0.8 once the threshold is 5 or lower.
        /// </summary>
        private float? getPastResponseSuccessRate(ImmutableList<CalendarTimeEntrySuggestionResponse> existingSuggestionResponses, string title)
        {
            var eventResponses = existingSuggestionResponses
                .Where(s => s.Title == title)
                .ToList();

            var succeededCount = eventResponses.Count(x => x.Accepted);
            return eventResponses.Count < thresholds.MinimalNumberOfCasesForPastSuccessRate
                ? null
                : (float)succeededCount / eventResponses.Count;
        }

        public bool IsEligible(ExternalCalendarEvent @event)
        {
            if (!predictionData.ContainsKey(@event.Title))
                return false;

            var data = predictionData[@event.Title];

            // A null past success rate passes the last check, so titles without enough response
            // history are judged on the first three thresholds alone.
            return data.NumOfCases >= thresholds.MinimalNumberOfCases
                   && data.ConversionConsistency >= thresholds.MinimalConversionConsistency
                   && data.ConversionProbability >= thresholds.MinimalConversionProbability
                   && (!data.PastPredictionsSuccessRate.HasValue || data.PastPredictionsSuccessRate >= thresholds.MinimalPastSuccessRate);
        }

        /// <summary>
        /// Does not check eligibility. It returns null for unknown titles and for known titles
        /// whose most common blueprint is null.
        /// </summary>
        public TimeEntryBlueprint GetTimeEntryBlueprint(ExternalCalendarEvent @event)
            => predictionData.GetOrDefault(@event.Title)?.TimeEntryBlueprint;

        /// <summary>
        /// A null Blueprint marks an ended event with no matching entry.
        /// </summary>
        private record EventWithMatchingTimeEntryBlueprint(
            IExternalCalendarEvent Event,
            TimeEntryBlueprint Blueprint);

        private record PredictionData(
            TimeEntryBlueprint TimeEntryBlueprint,
            float ConversionConsistency,
            float ConversionProbability,
            int NumOfCases,
            float? PastPredictionsSuccessRate);

        private record BlueprintCount(
            TimeEntryBlueprint Blueprint,
            int Count);
    }
}
