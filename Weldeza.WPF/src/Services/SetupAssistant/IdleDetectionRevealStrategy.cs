/*
 * Produces a signal that fires when a time entry is running and the system has seen no keyboard or
 * mouse input for more than an hour. While an entry runs, a one-minute timer polls the last-input
 * time. When no entry runs, the inner stream is swapped for one that never emits. Switch drops the
 * previous inner stream whenever the running state changes, so polling happens only while
 * tracking.
 */
using PInvoke;
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.WPF.Services.SetupAssistant
{
    public class IdleDetectionRevealStrategy : ISetupItemRevealStrategy
    {
        public SetupAssistantItemType ItemType => SetupAssistantItemType.IdleDetection;

        public IObservable<bool> CanReveal { get; }

        public IdleDetectionRevealStrategy(IInteractorFactory interactorFactory)
        {
            CanReveal = interactorFactory.TimeEntries.ObserveRunningTimeEntry()
                .Execute()
                .Select(te => te is not null)
                .DistinctUntilChanged()
                .Select(isRunning =>
                {
                    if (isRunning == false)
                    {
                        // Never, rather than an empty stream, keeps the switched output silent
                        // until an entry starts running again.
                        return Observable.Never(false);
                    }

                    // The change filter plus the true-only filter give one emission per idle
                    // stretch. For example, idle checks at minutes 61, 62 and 63 yield a single
                    // true; after new input, another idle hour is needed for the next one.
                    return Observable.Interval(TimeSpan.FromMinutes(1))
                        .Select(_ => getIdleTime() > TimeSpan.FromHours(1))
                        .DistinctUntilChanged()
                        .Where(CommonFunctions.IsTrue);
                })
                .Switch();
        }

        private static TimeSpan getIdleTime()
        {
            var lastInputInfo = default(User32.LASTINPUTINFO);
            lastInputInfo.cbSize = Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;

            // If the call fails, idle time reads as zero, so no reveal is triggered on that tick.
            if (!User32.GetLastInputInfo(out lastInputInfo))
                return TimeSpan.Zero;

            // Both tick counts are 32-bit milliseconds since boot. The unchecked unsigned
            // subtraction stays correct across the wrap: tick 5 after the wrap minus last input
            // 4294967290 gives 11 ms.
            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - lastInputInfo.dwTime));
        }
    }
}
