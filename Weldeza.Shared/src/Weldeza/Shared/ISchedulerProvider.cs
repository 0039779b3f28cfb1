using System.Reactive.Concurrency;

namespace Weldeza.Shared
{
    public interface ISchedulerProvider
    {
        IScheduler MainScheduler { get; }
        IScheduler BackgroundScheduler { get; }
        IScheduler DefaultScheduler { get; }
    }
}
