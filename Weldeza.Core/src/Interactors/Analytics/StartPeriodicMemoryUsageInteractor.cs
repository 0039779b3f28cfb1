using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Interactors.Analytics;

/// <summary>
/// Samples the app's memory every few minutes and keeps the running average and the peak in the
/// local settings, so they survive restarts. After a day's worth of samples they are reported
/// together with the number of stored entities, and a new period starts.
/// </summary>
internal sealed class StartPeriodicMemoryUsageInteractor : InteractorBase<IDisposable>
{
    private static readonly TimeSpan samplingInterval = TimeSpan.FromMinutes(5);
    /// <summary>
    /// 288 samples of 5 minutes make 24 hours, counted only while the app runs. Because the count
    /// survives restarts, one report may span several days.
    /// </summary>
    private const int samplesPerReport = 288;
    private const long bytesPerMegabyte = 1024 * 1024;

    private readonly ILocalSettings localSettings;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly IAnalyticsService analyticsService;
    private readonly ISchedulerProvider schedulerProvider;

    public StartPeriodicMemoryUsageInteractor(
        ILog log,
        ILocalSettings localSettings,
        IDatabaseQueryFactory databaseQueryFactory,
        IAnalyticsService analyticsService,
        ISchedulerProvider schedulerProvider)
        : base(log)
    {
        this.localSettings = localSettings;
        this.databaseQueryFactory = databaseQueryFactory;
        this.analyticsService = analyticsService;
        this.schedulerProvider = schedulerProvider;
    }

    /// <summary>
    /// Concat runs samples one at a time, so two samples never read and write the settings at once.
    /// The first sample comes after one interval.
    /// </summary>
    protected override IDisposable ExecuteInteractor()
        => Observable
            .Interval(samplingInterval, schedulerProvider.BackgroundScheduler)
            .Select(_ => Observable.FromAsync(() => sample(currentUsageInMegabytes())))
            .Concat()
            .Subscribe();

    private static int currentUsageInMegabytes()
    {
        using var process = Process.GetCurrentProcess();
        // Truncated to whole megabytes, e.g. 150,000,000 bytes gives 143.
        return (int)(process.WorkingSet64 / bytesPerMegabyte);
    }

    private async Task sample(int usage)
    {
        var count = localSettings.MemoryUsageCount.CurrentValue;
        var average = localSettings.AverageMemoryUsage.CurrentValue;
        // Running average, e.g. an average of 100 over 3 samples plus a sample of 120 gives (300 +
        // 120) / 4 = 105. The long keeps the product from overflowing.
        var newAverage = (int)(((long)average * count + usage) / (count + 1));
        var peak = Math.Max(localSettings.PeakMemoryUsage.CurrentValue, usage);
        count++;

        if (count < samplesPerReport)
        {
            localSettings.AverageMemoryUsage.Save(newAverage);
            localSettings.PeakMemoryUsage.Save(peak);
            localSettings.MemoryUsageCount.Save(count);
            return;
        }

        var entities = await databaseQueryFactory.Entities.GetEntitiesCount().Execute();
        analyticsService.Track(new MemoryUsageEvent(
            newAverage,
            peak,
            entities.TimeEntries.ToString(),
            entities.Projects.ToString(),
            entities.Tasks.ToString(),
            entities.Clients.ToString(),
            entities.Tags.ToString()));

        // The reset starts the next period from zero samples.
        localSettings.AverageMemoryUsage.Save(0);
        localSettings.PeakMemoryUsage.Save(0);
        localSettings.MemoryUsageCount.Save(0);
    }
}
