using System.Reactive.Concurrency;
using ReactiveUI;
using Weldeza.Shared;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// Main is the WPF dispatcher (the UI thread), background work runs on the task pool.
    /// </summary>
    public sealed class WpfSchedulerProvider : ISchedulerProvider
    {
        public IScheduler MainScheduler => RxApp.MainThreadScheduler;

        public IScheduler BackgroundScheduler => TaskPoolScheduler.Default;

        public IScheduler DefaultScheduler => Scheduler.Default;
    }
}
