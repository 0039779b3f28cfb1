using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// One failed step of a sync job: which job, what went wrong and in which step.
/// </summary>
public sealed record SyncErrorEvent(SyncJobType JobType, SyncErrorType ErrorType, SyncStep Step) : IAnalyticsEvent;

public sealed record WebSocketErrorEvent(string Message, SyncErrorType ErrorType) : IAnalyticsEvent;
