using System;
using System.Reactive.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Extensions;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Interactors.Analytics;

/// <summary>
/// Reports the user's settings once at start and then once a day.
/// </summary>
internal sealed class StartPeriodicSettingsSnapshotInteractor : InteractorBase<IDisposable>
{
    private static readonly TimeSpan snapshotInterval = TimeSpan.FromDays(1);

    private readonly ILocalSettings localSettings;
    private readonly IPreferencesInteractorFactory preferencesInteractorFactory;
    private readonly IAnalyticsService analyticsService;
    private readonly ISchedulerProvider schedulerProvider;
    private readonly IAutotrackingService autotrackingService;

    public StartPeriodicSettingsSnapshotInteractor(
        ILog log,
        ILocalSettings localSettings,
        IPreferencesInteractorFactory preferencesInteractorFactory,
        IAnalyticsService analyticsService,
        ISchedulerProvider schedulerProvider,
        IAutotrackingService autotrackingService)
        : base(log)
    {
        this.localSettings = localSettings;
        this.preferencesInteractorFactory = preferencesInteractorFactory;
        this.analyticsService = analyticsService;
        this.schedulerProvider = schedulerProvider;
        this.autotrackingService = autotrackingService;
    }

    /// <summary>
    /// StartImmediately sends one snapshot at start instead of after the first day. The interval is
    /// measured from start, so every restart sends one again. Preferences are read afresh for each
    /// snapshot.
    /// </summary>
    protected override IDisposable ExecuteInteractor()
        => Observable
            .Interval(snapshotInterval, schedulerProvider.BackgroundScheduler)
            .StartImmediately()
            .SelectMany(_ => preferencesInteractorFactory.Get().Execute())
            .Subscribe(preferences => analyticsService.Track(
                SettingsSnapshotEvent.From(localSettings, preferences, autotrackingService)));
}
