/*
 * Shared base for interactors that start time entries. It holds the origin and the database and
 * analytics access, and supplies two helpers that subclasses call in order.
 * CanStartNewRunningTimeEntry runs before a new running entry is written and deals with a running
 * pomodoro entry. ReportAnalyticsEvents runs after a successful write.
 */
using System;
using System.Threading.Tasks;

using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Analytics;
using Weldeza.Core.Services;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal abstract class TimeEntryCreationWithAnalyticsInteractorBase : InteractorBase<Task<TimeEntry>>
    {
        protected readonly IAnalyticsService AnalyticsService;
        /// <summary>
        /// Recorded in every start event, and also decides whether a keyboard-shortcut event is
        /// sent.
        /// </summary>
        protected readonly TimeEntryStartOrigin Origin;
        protected readonly IDatabaseQueryFactory DatabaseQueryFactory;

        private readonly IPomodoroTimerService pomodoroTimerService;

        public TimeEntryCreationWithAnalyticsInteractorBase(
            ILog log,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            IPomodoroTimerService pomodoroTimerService,
            TimeEntryStartOrigin origin)
            : base(log)
        {
            AnalyticsService = analyticsService;
            DatabaseQueryFactory = databaseQueryFactory;
            this.pomodoroTimerService = pomodoroTimerService;
            Origin = origin;
        }

        protected async Task<bool> CanStartNewRunningTimeEntry()
        {
            var runningTimeEntry = await DatabaseQueryFactory.TimeEntries.GetRunningTimeEntry(includeContext: true).Execute();
            // Only a running pomodoro entry needs the user's say; in every other case the method
            // returns true without prompting.
            if (runningTimeEntry.IsPomodoroTimeEntry())
            {
                var isConfirmed = await pomodoroTimerService.ConfirmNewTimeEntryStart();
                // A declined confirmation leaves the session running, and the callers then return
                // null without writing anything.
                if (!isConfirmed)
                    return false;

                // The user has just confirmed, so the session is stopped without asking again.
                await pomodoroTimerService.StopSession(askForConfirmation: false);
            }

            return true;
        }

        protected void ReportAnalyticsEvents(TimeEntry timeEntry, bool isContinue)
        {
            AnalyticsService.Track(StartTimeEntryEvent.From(Origin, timeEntry));

            // Only the two keyboard-shortcut origins add a second event. The shortcut reported
            // depends on isContinue, not on which origin matched: a KeyboardShortcutNew start
            // passed isContinue true is logged as ContinueTimeEntry.
            if (Origin is TimeEntryStartOrigin.KeyboardShortcutNew or TimeEntryStartOrigin.KeyboardShortcutContinueMostRecent)
            {
                var shortcut = isContinue
                    ? KeyboardShortcut.ContinueTimeEntry
                    : KeyboardShortcut.StartTimeEntry;
                AnalyticsService.Track(new KeyboardShortcutEvent(shortcut));
            }
        }
    }
}
