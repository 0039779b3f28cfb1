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
            /// <summary>Signs in a container whose time service runs on the given scheduler.</summary>
            public static System.Threading.Tasks.Task<TestContainer> SignedInOn(IScheduler clock) => SignedIn(clock);

            /// <summary>The window titles the platform reports as they come to the front.</summary>
            public BehaviorSubject<WindowInfo> WindowInFront => ForegroundWindow;

            /// <summary>The seconds since the last input, as the platform reports them.</summary>
            public Subject<long> SecondsIdle => IdleSeconds;
        }
    }
}
