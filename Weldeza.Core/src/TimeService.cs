using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Weldeza.Core;

/// <summary>
/// The app's clock. Every time and every tick comes from the scheduler it is given, so a test
/// scheduler drives it completely.
/// </summary>
public sealed class TimeService : ITimeService
{
    private readonly IScheduler scheduler;
    private readonly Subject<Unit> significantTimeChange = new Subject<Unit>();

    public TimeService(IScheduler scheduler)
    {
        this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

        // Each subscriber gets a tick just after every whole second. The next tick is scheduled
        // from the current time each round, so no second is skipped even when a tick is late.
        CurrentDateTimeObservable = Observable.Create<DateTimeOffset>(observer =>
            scheduler.Schedule(untilNextSecond(), self =>
            {
                observer.OnNext(CurrentDateTime);
                self(untilNextSecond());
            }));

        // The local date is compared on every tick and on a significant time change (time zone or
        // clock change); only a change of date emits, as that day's local midnight.
        MidnightObservable = CurrentDateTimeObservable
            .Merge(significantTimeChange.Select(_ => CurrentDateTime))
            .Select(now => now.ToLocalTime().Date)
            .DistinctUntilChanged()
            .Skip(1)
            .Select(date => new DateTimeOffset(date, TimeZoneInfo.Local.GetUtcOffset(date)))
            .Publish()
            .RefCount();
    }

    public DateTimeOffset CurrentDateTime => scheduler.Now;

    public IObservable<DateTimeOffset> CurrentDateTimeObservable { get; }

    public IObservable<DateTimeOffset> MidnightObservable { get; }

    public IObservable<Unit> SignificantTimeChangeObservable => significantTimeChange.AsObservable();

    public void SignificantTimeChanged() => significantTimeChange.OnNext(Unit.Default);

    /// <summary>
    /// Emits the interval after each period; with startImmediately the first value comes at once.
    /// </summary>
    public IObservable<TimeSpan> ObserveInterval(TimeSpan interval, bool startImmediately = false)
    {
        var ticks = Observable.Interval(interval, scheduler).Select(_ => interval);
        return startImmediately ? ticks.StartWith(scheduler, interval) : ticks;
    }

    public Task RunAfterDelay(TimeSpan delay, Action action)
        => Observable.Timer(delay, scheduler).Do(_ => action()).ToTask();

    private TimeSpan untilNextSecond()
    {
        var now = CurrentDateTime;
        return TimeSpan.FromTicks(TimeSpan.TicksPerSecond - now.Ticks % TimeSpan.TicksPerSecond)
            + TimeSpan.FromMilliseconds(5);
    }
}
