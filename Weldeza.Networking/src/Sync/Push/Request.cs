using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json.Linq;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Networking.Sync.Push
{
    /// <summary>
    /// One push: the actions per entity kind, in the order the server applies them.
    /// </summary>
    public sealed class Request : ISyncPushRequest
    {
        /// <summary>
        /// Every kind defaults to an empty list so ToJson and IsEmpty can enumerate all of them.
        /// None may be set to null.
        /// </summary>
        public IEnumerable<IPushAction> Workspaces { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Clients { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Projects { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Tasks { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Tags { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Favorites { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> Goals { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> TimeEntries { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> SharedTimeEntryInvitations { get; init; } = ImmutableList<IPushAction>.Empty;
        public IEnumerable<IPushAction> ProjectPins { get; init; } = ImmutableList<IPushAction>.Empty;
        /// <summary>
        /// Single actions, not lists. Null means nothing to send for them.
        /// </summary>
        public IPushAction Preferences { get; init; }
        public IPushAction User { get; init; }

        /// <summary>
        /// True only when every list is empty and neither single action is set. Each sequence is
        /// enumerated once.
        /// </summary>
        public bool IsEmpty
            => new[] { Workspaces, Clients, Projects, Tasks, Tags, Favorites, Goals, TimeEntries, SharedTimeEntryInvitations, ProjectPins }.All(actions => !actions.Any())
               && Preferences == null && User == null;

        internal JObject ToJson()
        {
            // Every list key is always written, even as []. Preferences and user keys appear only
            // when set.
            var json = new JObject
            {
                ["workspaces"] = list(Workspaces), ["clients"] = list(Clients), ["projects"] = list(Projects),
                ["tasks"] = list(Tasks), ["tags"] = list(Tags), ["favorites"] = list(Favorites), ["goals"] = list(Goals),
                ["time_entries"] = list(TimeEntries), ["shared_time_entry_invitations"] = list(SharedTimeEntryInvitations),
                ["project_pins"] = list(ProjectPins)
            };
            if (Preferences != null) json["preferences"] = action(Preferences);
            if (User != null) json["user"] = action(User);
            return json;
        }

        private static JArray list(IEnumerable<IPushAction> actions) => new JArray(actions.Select(action).ToArray());

        private static JObject action(IPushAction action)
        {
            // The enum name is lowercased, so Create becomes "create".
            var json = new JObject { ["type"] = action.Type.ToString().ToLowerInvariant() };
            // The shape of meta follows its type. Any other meta, such as null for preferences,
            // writes no meta key.
            if (action.Meta is CreateMeta create)
                json["meta"] = new JObject { ["client_assigned_id"] = create.ClientAssignedId };
            else if (action.Meta is ModificationMeta modification)
                json["meta"] = new JObject { ["id"] = modification.Id, ["workspace_id"] = modification.WorkspaceId };
            // Deletes carry a null payload, so they have no payload key.
            if (action.Payload is JObject payload)
                json["payload"] = payload;
            return json;
        }
    }

    /// <summary>
    /// Meta of a create action: the local id the answer is matched by.
    /// </summary>
    public sealed record CreateMeta(long ClientAssignedId);

    internal sealed record PushAction(ActionType Type, object Meta, JObject Payload) : IPushAction
    {
        /// <summary>
        /// The interface exposes Payload as object, while the record keeps it typed as JObject.
        /// </summary>
        object IPushAction.Payload => Payload;
    }
}
