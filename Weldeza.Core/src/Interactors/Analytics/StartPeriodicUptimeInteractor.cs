using System;
using System.Reactive.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Interactors.Analytics;

/// <summary>
/// Counts the hours the app runs. The count is kept across restarts, so the hours of the previous
/// run are reported when the next run starts, and counting then starts again from zero.
/// </summary>
internal sealed class StartPeriodicUptimeInteractor : InteractorBase<IDisposable>
{
    private static readonly TimeSpan countingInterval = TimeSpan.FromHours(1);

    private readonly ILocalSettings localSettings;
    private readonly IAnalyticsService analyticsService;
    private readonly ISchedulerProvider schedulerProvider;

    public StartPeriodicUptimeInteractor(
        ILog log,
        ILocalSettings localSettings,
        IAnalyticsService analyticsService,
        ISchedulerProvider schedulerProvider)
        : base(log)
    {
        this.localSettings = localSettings;
        this.analyticsService = analyticsService;
        this.schedulerProvider = schedulerProvider;
    }

    protected override IDisposable ExecuteInteractor()
    {
        var previousRunHours = localSettings.UptimeDurationInHours.CurrentValue;
        if (previousRunHours > 0)
            analyticsService.Track(new UptimeEvent(previousRunHours.ToString()));
        localSettings.UptimeDurationInHours.Save(0);

        return Observable
            .Interval(countingInterval, schedulerProvider.BackgroundScheduler)
            .Subscribe(_ => localSettings.UptimeDurationInHours.Save(
                localSettings.UptimeDurationInHours.CurrentValue + 1));
    }
}
