/*
 * Describes the data returned by one sync pull: one immutable list per entity kind, plus the user,
 * preferences and server time, with Origin naming where a pull came from. IsEmpty is a default
 * interface member, so it is reached only through an ISyncPullResponse reference unless an
 * implementer declares its own.
 */
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;

namespace Weldeza.Shared.Models.Sync
{
    public interface ISyncPullResponse
    {
        long ServerTime { get; }
        ImmutableList<INetworkingClient> Clients { get; }
        ImmutableList<INetworkingProject> Projects { get; }
        ImmutableList<INetworkingTag> Tags { get; }
        ImmutableList<INetworkingTask> Tasks { get; }
        ImmutableList<INetworkingTimeEntry> TimeEntries { get; }
        ImmutableList<INetworkingOrganization> Organizations { get; }
        ImmutableList<INetworkingWorkspace> Workspaces { get; }
        ImmutableList<INetworkingFavorite> Favorites { get; }
        ImmutableList<INetworkingSharedTimeEntryInvitation> SharedTimeEntryInvitations { get; }
        ImmutableList<INetworkingGoal> Goals { get; }
        INetworkingUser User { get; }
        INetworkingPreferences Preferences { get; }

        /// <summary>
        /// ServerTime is ignored, so a pull with no list entries and no user or preferences counts
        /// as empty whatever its server time, while one non-null User alone makes this false.
        /// </summary>
        public bool IsEmpty =>
            areNullOrEmpty(Clients, Projects, Tags, Tasks, TimeEntries, Organizations, Workspaces,
                    Favorites, SharedTimeEntryInvitations, Goals)
                && User == null
                && Preferences == null;

        /// <summary>
        /// Takes the non-generic IList, which ImmutableList&lt;T&gt; implements, so lists of
        /// different element types fit one params array; a null list counts the same as an empty
        /// one.
        /// </summary>
        private static bool areNullOrEmpty(params IList[] lists) =>
            lists.All(list => list == null || list.Count == 0);


        public enum Origin
        {
            SyncApiIncremental,
            SyncApiPartial,
            SyncApiAll,
            WebSocket,
        }
    }
}
