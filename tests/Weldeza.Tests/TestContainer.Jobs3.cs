using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What jobs 18-27 need of the test container: a clock the test moves, where a job waits
        /// (pomodoro, reminders, idle, autotracking at a set time), the windows the test brings to
        /// the front and the idle periods it reports.
        /// </summary>
        internal sealed partial class TestContainer
        {
            [System.ThreadStatic] private static IScheduler clockForNextContainer;

            private readonly IScheduler testClock = clockForNextContainer;

            /// <summary>Signs in a container whose time service runs on the given scheduler.</summary>
            public static async System.Threading.Tasks.Task<TestContainer> SignedInOn(IScheduler clock)
            {
                clockForNextContainer = clock;
                try { return await SignedIn(); }
                finally { clockForNextContainer = null; }
            }

            /// <summary>The window titles the platform reports as they come to the front.</summary>
            public BehaviorSubject<WindowInfo> WindowInFront { get; } = new BehaviorSubject<WindowInfo>(null);

            /// <summary>The seconds since the last input, as the platform reports them.</summary>
            public Subject<long> SecondsIdle { get; } = new Subject<long>();

            protected override ITimeService CreateTimeService() => new TimeService(testClock ?? SchedulerProvider.DefaultScheduler);

            protected override IAutotrackingService CreateAutotrackingService()
                => new AutotrackingService(InteractorFactory, DatabaseQueryFactory, SchedulerProvider, new WindowsInFront(WindowInFront),
                    TimeService, PomodoroTimerService, AnalyticsService);

            protected override IIdleNotificationService CreateIdleNotificationService()
                => new IdleNotificationService(InteractorFactory, new Idle(SecondsIdle), TimeService, SchedulerProvider);

            private sealed class Idle(IObservable<long> seconds) : IIdleDetectionService
            {
                public IObservable<long> IdleSeconds => seconds;
                public void Dispose() { }
            }

            private sealed class WindowsInFront(BehaviorSubject<WindowInfo> window) : IForegroundWindowInfoProvider
            {
                public WindowInfo GetForegroundWindowInfo() => window.Value;
                public IObservable<WindowInfo> ForegroundWindowChanged => window.Where(info => info != null);
            }
        }
    }
}
