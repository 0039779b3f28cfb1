/*
 * One record pairing the origin and action of a project's creation.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record ProjectCreatedEvent(EntityCreationOrigin Origin, EntityCreationAction Action) : IAnalyticsEvent;
