/*
 * Server reply to a push that mirrors the request. Each collection kind gets a list of per-entity
 * results, and each result is tagged with an entity id. The user and preferences each get a single
 * result. The request's SharedTimeEntryInvitations correspond to TimeEntryInvitations here. Every
 * list is an ImmutableList, so readers cannot alter the response through it.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;

namespace Weldeza.Shared.Models.Sync;

public interface ISyncPushResponse
{
    ImmutableList<IEntityActionResult<INetworkingClient>> Clients { get; }

    ImmutableList<IEntityActionResult<INetworkingProject>> Projects { get; }

    ImmutableList<IEntityActionResult<INetworkingTag>> Tags { get; }

    ImmutableList<IEntityActionResult<INetworkingTask>> Tasks { get; }

    ImmutableList<IEntityActionResult<INetworkingFavorite>> Favorites { get; }

    ImmutableList<IEntityActionResult<INetworkingTimeEntry>> TimeEntries { get; }

    ImmutableList<IEntityActionResult<INetworkingWorkspace>> Workspaces { get; }

    ImmutableList<IEntityActionResult<INetworkingSharedTimeEntryInvitation>> TimeEntryInvitations { get; }

    ImmutableList<IEntityActionResult<INetworkingGoal>> Goals { get; }

    ImmutableList<IEntityActionResult<INetworkingProjectPin>> ProjectPins { get; }

    IActionResult<INetworkingUser> User { get; }

    IActionResult<INetworkingPreferences> Preferences { get; }
}
