/*
 * Batch of changes to push, grouped by entity kind. Each collection kind gets a sequence of
 * IPushAction, while preferences and the user each get a single action. Each action carries its
 * own type, meta and payload.
 */
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Sync;

public interface ISyncPushRequest
{
    IEnumerable<IPushAction> TimeEntries { get; }

    IEnumerable<IPushAction> Favorites { get; }

    IEnumerable<IPushAction> Tags { get; }

    IEnumerable<IPushAction> Projects { get; }

    IEnumerable<IPushAction> Tasks { get; }

    IEnumerable<IPushAction> Clients { get; }

    IEnumerable<IPushAction> Workspaces { get; }

    IEnumerable<IPushAction> SharedTimeEntryInvitations { get; }

    IEnumerable<IPushAction> Goals { get; }
    IEnumerable<IPushAction> ProjectPins { get; }

    IPushAction Preferences { get; }

    IPushAction User { get; }
}
