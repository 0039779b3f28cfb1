/*
 * Sends single PostHog events as Tasks and starts four periodic jobs (flush, settings snapshot,
 * uptime, memory usage), each yielding an IDisposable instead.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.PostHog;

namespace Weldeza.Core.Interactors;

public interface IAnalyticsInteractorFactory
{
    IInteractor<Task> SendPostHogMessage(PostHogEvent posthogMessage);
    IInteractor<System.IDisposable> StartPeriodicPostHogAnalyticsFlush();
    IInteractor<System.IDisposable> StartPeriodicSettingsSnapshot();
    IInteractor<System.IDisposable> StartPeriodicUptime();
    IInteractor<System.IDisposable> StartPeriodicMemoryUsage();
}
