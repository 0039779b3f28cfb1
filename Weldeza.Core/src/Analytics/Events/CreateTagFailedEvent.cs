/*
 * Immutable analytics event record carrying the origin and action of a failed tag creation.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record CreateTagFailedEvent(
    EntityCreationOrigin Origin,
    EntityCreationAction Action
) : IAnalyticsEvent;
