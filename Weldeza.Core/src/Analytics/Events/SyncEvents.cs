/*
 * IAnalyticsEvent records; ForceStopSync has no parameters, so all instances compare equal.
 */
using Weldeza.Core.Analytics;
using Weldeza.Shared.Analytics;
namespace Weldeza.Core.Analytics.Events;

public sealed record ManualForceSyncTriggeredEvent(ManualForceSyncOrigin Origin) : IAnalyticsEvent;

public sealed record ForceStopSync() : IAnalyticsEvent;
