using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using PInvoke;
using Weldeza.Core.Services;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// Reads the seconds since the last keyboard or mouse input (GetLastInputInfo) once a second.
    /// </summary>
    public sealed class IdleDetectionService : IIdleDetectionService
    {
        private readonly BehaviorSubject<long> idleSeconds = new(0);
        private readonly IDisposable polling;

        public IObservable<long> IdleSeconds => idleSeconds.AsObservable();

        public IdleDetectionService(IScheduler scheduler)
        {
            polling = Observable.Interval(TimeSpan.FromSeconds(1), scheduler)
                .Select(_ => getIdleSeconds())
                .DistinctUntilChanged()
                .Subscribe(idleSeconds.OnNext);
        }

        public void Dispose()
        {
            polling.Dispose();
            idleSeconds.OnCompleted();
        }

        private static long getIdleSeconds()
        {
            var lastInputInfo = new User32.LASTINPUTINFO { cbSize = Marshal.SizeOf<User32.LASTINPUTINFO>() };
            if (!User32.GetLastInputInfo(out lastInputInfo))
                return 0;

            // Unsigned, so the tick count wrapping after 49.7 days still gives the right span.
            return unchecked((uint)Environment.TickCount - lastInputInfo.dwTime) / 1000;
        }
    }
}
