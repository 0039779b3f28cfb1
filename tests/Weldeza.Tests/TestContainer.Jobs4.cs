using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared.Analytics;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What jobs 42-54 need of the test container beyond the shared part: the onboarding hints
        /// as the Windows container gives them, and the installer's update service as a recording
        /// stand-in given through the container's interface.
        /// </summary>
        internal sealed partial class TestContainer : IDependencyContainer
        {
            public RecordingUpdates Updates { get; } = new RecordingUpdates();
            IUpdateService IDependencyContainer.UpdateService => Updates;
            public RecordingShutdown Shutdown { get; } = new RecordingShutdown();
            IShutdownDetectionService IDependencyContainer.ShutdownDetectionService => Shutdown;
            public RecordingAnalytics Analytics { get; } = new RecordingAnalytics();
            IAnalyticsService IDependencyContainer.AnalyticsService => Analytics;

            protected override IOnboardingService CreateOnboardingService()
                => new OnboardingService(InteractorFactory, AnalyticsService, DatabaseQueryFactory, TimeService, SchedulerProvider);
        }

        /// <summary>
        /// The installer's update service: what was asked of it, and the status the test makes it
        /// report.
        /// </summary>
        internal sealed class RecordingUpdates : IUpdateService
        {
            public BehaviorSubject<UpdateCheckStatus> Status { get; } = new BehaviorSubject<UpdateCheckStatus>(UpdateCheckStatus.NoUpdatesAvailable);
            public int Checks { get; private set; }
            public int Restarts { get; private set; }
            public bool PeriodicChecksStarted { get; private set; }

            public bool IsUpdateCheckEnabled => true;
            public IObservable<UpdateCheckStatus> UpdateStatus => Status;
            public void CheckForUpdates() => Checks++;
            public void RestartAndUpdate() => Restarts++;
            public IObservable<Unit> StartPeriodicUpdateChecks() => Observable.Defer(() =>
            {
                PeriodicChecksStarted = true;
                return Observable.Never<Unit>();
            });
        }

        /// <summary>
        /// The analytics the view models report, as the Windows container hands them to its
        /// providers.
        /// </summary>
        internal sealed class RecordingAnalytics : IAnalyticsService
        {
            public System.Collections.Concurrent.ConcurrentQueue<IAnalyticsEvent> Events { get; } = new();

            public void Track(IAnalyticsEvent analyticsEvent) => Events.Enqueue(analyticsEvent);
            public void Track(Exception exception) { }
        }

        /// <summary>
        /// Windows' end of the session, as the test raises it, and how often shutdown was held
        /// back for the running entry to stop.
        /// </summary>
        internal sealed class RecordingShutdown : IShutdownDetectionService
        {
            public Subject<Unit> Events { get; } = new Subject<Unit>();
            public int Waits { get; private set; }

            public IObservable<Unit> ShutdownEvents => Events;
            public void WaitWithShutdownUntilTimeEntryIsStopped() => Waits++;
        }
    }
}
