using System.Reactive.Concurrency;
using Weldeza.Core;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What jobs 18-27 need of the test container: a clock the test moves, where a job waits
        /// (pomodoro, reminders, idle, autotracking at a set time).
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

            protected override ITimeService CreateTimeService() => new TimeService(testClock ?? SchedulerProvider.DefaultScheduler);
        }
    }
}
