/*
 * Analytics event reporting whether a project is pinned after toggling.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record ProjectPinToggledEvent(bool IsPinned) : IAnalyticsEvent;
