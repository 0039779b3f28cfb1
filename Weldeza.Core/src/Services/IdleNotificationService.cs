/*
 * Turns idle-second readings into notifications about the running time entry. Idle detection
 * settings are cached from a preferences subscription. Each new idle reading or running entry
 * recomputes a message, which is null below the configured threshold. Viewed as old/new pairs, the
 * stream emits the earlier message only when a message is followed by null, that is, when the user
 * comes back after being idle long enough.
 */
using System;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Services
{
    public class IdleNotificationService : IIdleNotificationService
    {
        private readonly ITimeService timeService;

        /// <summary>
        /// Written by the preferences subscription and read by getIdleNotificationIfNeeded, which
        /// dereferences it. Preferences must therefore emit before the first idle reading arrives.
        /// </summary>
        private IdleDetectionSettings settings;

        public IObservable<IdleNotificationMessage> IdleDetected { get; }

        public IdleNotificationService(
            IInteractorFactory interactorFactory,
            IIdleDetectionService idleDetectionService,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider)
        {
            this.timeService = timeService;

            interactorFactory.Preferences.ObserveChanges().Execute()
                .Select(preferences => preferences.IdleDetectionSettings)
                .Subscribe(s => settings = s);

            var timeEntryObservable = interactorFactory.TimeEntries.ObserveRunningTimeEntry(true).Execute();
            IdleDetected = idleDetectionService.IdleSeconds
                .CombineLatest(timeEntryObservable, getIdleNotificationIfNeeded)
                .ObserveOn(schedulerProvider.BackgroundScheduler)
                .ObserveUpdates()
                .Where(idle => idle.Old != null && idle.New == null)
                .Select(idle => idle.Old);
        }

        private IdleNotificationMessage getIdleNotificationIfNeeded(long idleSeconds, TimeEntry runningEntry)
        {
            if (!(settings.Enabled && runningEntry != null) || runningEntry.IsPomodoroTimeEntry()) return null;

            // Idle time is capped at how long the entry has run, so idleness from before the entry
            // started is not counted. Example: 1,200 idle seconds, an entry started 600 seconds
            // ago and an Interval of 5 give 600 ≥ 300. The IdleSince is then the entry's start.
            var runningTime = (timeService.CurrentDateTime - runningEntry.Start).TotalSeconds;
            var actualIdleInSeconds = Math.Min(idleSeconds, runningTime);
            var idleSinceThreshold = settings.Interval * 60;
            var notify = actualIdleInSeconds >= idleSinceThreshold;

            if (!notify) return null;

            var idleDuration = TimeSpan.FromSeconds(actualIdleInSeconds);
            return new IdleNotificationMessage(runningEntry, timeService.CurrentDateTime - idleDuration);
        }
    }
}
