/*
 * Immutable analytics event record that holds the favorite's creation origin and whether it is
 * public.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record FavoriteCreatedEvent(FavoriteCreationOrigin Origin, bool IsPublic) : IAnalyticsEvent;
