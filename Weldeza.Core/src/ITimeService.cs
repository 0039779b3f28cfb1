/*
 * Source of time for the app: the current instant, a delayed action run as a Task, and observables
 * for midnight, the current time, significant time changes and fixed intervals.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Weldeza.Core;

public interface ITimeService
{
    DateTimeOffset CurrentDateTime { get; }

    Task RunAfterDelay(TimeSpan delay, Action action);

    IObservable<DateTimeOffset> MidnightObservable { get; }

    IObservable<DateTimeOffset> CurrentDateTimeObservable { get; }

    IObservable<Unit> SignificantTimeChangeObservable { get; }

    IObservable<TimeSpan> ObserveInterval(TimeSpan interval, bool startImmediately = false);

    void SignificantTimeChanged();
}
