/*
 * Analytics event record for a failed project creation, holding a workspaces count plus origin and
 * action.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record CreateProjectFailedEvent(
    int WorkspacesCount,
    EntityCreationOrigin Origin,
    EntityCreationAction Action
) : IAnalyticsEvent;
