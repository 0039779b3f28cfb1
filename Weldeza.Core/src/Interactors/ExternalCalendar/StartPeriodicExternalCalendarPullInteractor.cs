/*
 * Starts a daily pull of external calendars that runs only while calendar events are enabled in
 * preferences. The pull interval ticks on the given scheduler and is combined with a stream of the
 * preference flag. Each pull is forced, so the five-minute throttle in the pull interactor does
 * not skip it. Disposing the returned subscription stops further pulls.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using static Weldeza.Shared.Extensions.ReactiveExtensions;

namespace Weldeza.Core.Interactors.ExternalCalendar;

internal class StartPeriodicExternalCalendarPullInteractor : InteractorBase<IDisposable>
{
    private static readonly TimeSpan pullInterval = TimeSpan.FromDays(1);

    private readonly IInteractorFactory interactorFactory;
    private readonly IScheduler scheduler;

    public StartPeriodicExternalCalendarPullInteractor(
        ILog log, IInteractorFactory interactorFactory, IScheduler scheduler)
        : base(log)
    {
        this.interactorFactory = interactorFactory;
        this.scheduler = scheduler;
    }

    protected override IDisposable ExecuteInteractor()
    {
        // DistinctUntilChanged passes the flag on only when it flips, so other preference changes
        // do not trigger a pull.
        var isEnabled =
            interactorFactory.Preferences.ObserveChanges()
                .Execute()
                .Select(preferences => preferences.ShowEventsInCalendar)
                .DistinctUntilChanged();
        
        // CombineLatestWhere gates the daily ticks on the enabled flag before each tick is passed
        // to pullExternalCalendars.
        return Observable.Interval(pullInterval, scheduler)
            .StartImmediately()
            .CombineLatestWhere(isEnabled)
            .Subscribe(pullExternalCalendars);
    }

    private Task pullExternalCalendars()
        => interactorFactory.ExternalCalendar.PullExternalCalendars(force: true).Execute();
}
