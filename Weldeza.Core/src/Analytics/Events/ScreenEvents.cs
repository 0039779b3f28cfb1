/*
 * IAnalyticsEvent records naming a visited screen or a changed settings group.
 */
using Weldeza.Shared.Analytics;
namespace Weldeza.Core.Analytics.Events;

public sealed record ScreenVisitedEvent(AppScreen Screen) : IAnalyticsEvent;

public sealed record SettingsChangedEvent(SettingsGroup Group): IAnalyticsEvent;
