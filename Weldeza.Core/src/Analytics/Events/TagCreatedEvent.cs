/*
 * Immutable analytics event record carrying the origin and action of a tag creation.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record TagCreatedEvent(
    EntityCreationOrigin Origin,
    EntityCreationAction Action
) : IAnalyticsEvent;
