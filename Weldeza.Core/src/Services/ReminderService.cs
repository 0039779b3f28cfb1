/*
 * Emits the current time on Trigger once no time entry has been active for the configured number
 * of minutes. The constructor subscribes to reminder-setting changes and to clock ticks combined
 * with the running or future entries, and both paths update the shared nextTriggerTime countdown.
 * On each tick, an active entry clears the countdown, an unset countdown starts, and a reached one
 * fires if the settings allow scheduling then. Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Reminders;

namespace Weldeza.Core.Services;

public class ReminderService : IReminderService
{
    /// <summary>
    /// Null means no countdown; the next tick with nothing active restarts it from that tick.
    /// </summary>
    private DateTimeOffset? nextTriggerTime;
    private readonly ITimeService timeService;
    private readonly IObservable<ImmutableList<TimeEntry>> futureOrRunningTimeEntries;
    private readonly CompositeDisposable disposable = new();
    private readonly Subject<DateTimeOffset> trigger = new();
    private ReminderSettings settings = ReminderSettings.Off;

    public IObservable<DateTimeOffset> Trigger { get; }

    private ReminderService()
    {
        Trigger = Observable.Never<DateTimeOffset>();
    }

    /// <summary>
    /// Its Trigger never emits, and it subscribes to nothing, leaving timeService null.
    /// </summary>
    public static ReminderService NoReminders => new();

    public ReminderService(ITimeService timeService, IInteractorFactory interactorFactory)
    {
        this.timeService = timeService;
        Trigger = trigger;

        interactorFactory.Preferences.ObserveChanges().Execute()
                         .Select(preferences => preferences.ReminderSettings)
                         .Subscribe(onSettingsChanged)
                         .DisposedBy(disposable);

        // Filters against the clock when each list arrives, so an entry that later ends stays in
        // the list until the entries change again.
        futureOrRunningTimeEntries = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(false).Execute()
                                                      .Select(getFutureOrRunningTimeEntries)
                                                      .DistinctUntilChanged();

        timeService.CurrentDateTimeObservable
                   .Select(timeStamp => timeStamp.ToLocalTime())
                   .CombineLatest(futureOrRunningTimeEntries)
                   .Subscribe(evaluateReminderState)
                   .DisposedBy(disposable);
    }

    private ImmutableList<TimeEntry> getFutureOrRunningTimeEntries(IEnumerable<TimeEntry> timeEntries)
    {
        var currentTime = timeService.CurrentDateTime;
        return timeEntries.Where(te => te.IsActiveOrFuture(currentTime))
                          .OrderBy(te => te.Start)
                          .ToImmutableList();
    }

    private void onSettingsChanged(ReminderSettings settings)
    {
        this.settings = settings;
        if (!settings.Enabled)
        {
            nextTriggerTime = null;
            return;
        }

        nextTriggerTime = timeService.CurrentDateTime + TimeSpan.FromMinutes(settings.Interval);
    }

    private void evaluateReminderState(DateTimeOffset now, ImmutableList<TimeEntry> timeEntries)
    {
        // Any entry active at this tick cancels the countdown, so only time with nothing active
        // counts.
        var hasRunningOrFutureEntry = timeEntries.Any(te => te.IsActiveAt(now));

        if (hasRunningOrFutureEntry)
        {
            nextTriggerTime = null;
            return;
        }

        if (!nextTriggerTime.HasValue)
        {
            // Example: with an Interval of 30, a tick at 9:00 sets the reminder for 9:30.
            nextTriggerTime = now + TimeSpan.FromMinutes(settings.Interval);
        }
        else if (now >= nextTriggerTime)
        {
            if (settings.CanSchedule(now))
            {
                trigger.OnNext(now);
            }

            // Restarts even when scheduling was refused, so a skipped reminder waits a full
            // interval.
            nextTriggerTime = now + TimeSpan.FromMinutes(settings.Interval);
        }
    }

    public void Dispose()
    {
        disposable.Dispose();
    }
}
