using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Models;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Networking.Sync.Pull
{
    /// <summary>
    /// One websocket message: the entities that changed on the server, in the shape of a pull.
    /// A message may leave out properties that did not change; those are filled in from the
    /// local models before <see cref="Build"/>.
    /// </summary>
    public sealed class ResponseBuilder
    {
        /// <summary>
        /// Arrays in the message replace the local arrays: tag_ids [3] over a local [1, 2] gives
        /// [3], not [1, 2, 3]. An explicit null overwrites the local value, and on reading, Json
        /// then leaves that property at its default.
        /// </summary>
        private static readonly Newtonsoft.Json.Linq.JsonMergeSettings mergeSettings = new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Merge
        };

        private readonly JObject data;

        internal ResponseBuilder(JObject data)
        {
            // With no data, Build gives a PullResponse whose lists are all null.
            this.data = data ?? new JObject();
        }

        /// <summary>
        /// Each property parses data again, so values read before the SetMissing calls lack the
        /// filled-in properties.
        /// </summary>
        public INetworkingUser User => data["user"].As<INetworkingUser>();

        public INetworkingPreferences Preferences => data["preferences"].As<INetworkingPreferences>();

        public IEnumerable<INetworkingWorkspace> Workspaces => list<INetworkingWorkspace>("workspaces");

        public IEnumerable<INetworkingGoal> Goals => list<INetworkingGoal>("goals");

        public IEnumerable<INetworkingProject> Projects => list<INetworkingProject>("projects");

        public IEnumerable<INetworkingTimeEntry> TimeEntries => list<INetworkingTimeEntry>("time_entries");

        /// <summary>
        /// Drops the time entries of other users.
        /// </summary>
        public void FilterTimeEntriesByUser(long userServerId)
        {
            if (data["time_entries"] is JArray timeEntries)
                data["time_entries"] = new JArray(timeEntries.Where(t => t["user_id"] is not JValue { Type: JTokenType.Integer } id || (long)id == userServerId).ToArray());
        }

        public void SetMissingPropertiesForUser(Shared.Models.User user) => fill("user", Wire.User(user));

        public void SetMissingPropertiesForPreferences(Shared.Models.Preferences preferences)
            => fill("preferences", Wire.Preferences(preferences, changedOnly: false));

        public void SetMissingPropertiesForWorkspace(ImmutableList<Shared.Models.Workspace> workspaces)
            => fill("workspaces", workspaces, w => w.ServerId, Wire.Workspace);

        public void SetMissingPropertiesForGoal(ImmutableList<Shared.Models.Goal> goals)
            => fill("goals", goals, g => g.ServerId, Wire.Goal);

        public void SetMissingPropertiesForProjects(ImmutableList<Shared.Models.Project> projects)
            => fill("projects", projects, p => p.ServerId, Wire.Project);

        public ISyncPullResponse Build() => data.As<PullResponse>();

        private IEnumerable<T> list<T>(string key)
            => (data[key] as JArray ?? new JArray()).Select(item => item.As<T>()).ToList();

        /// <summary>
        /// Acts only when the message has an object under key. The local JSON is the base, and
        /// every received property wins.
        /// </summary>
        private void fill(string key, JObject local)
        {
            if (data[key] is JObject received)
                data[key] = merged(local, received);
        }

        private void fill<T>(string key, IEnumerable<T> locals, Func<T, long?> serverId, Func<T, JObject> toJson)
        {
            // Nothing changes when the message has no array under key, or when no locals are
            // given.
            if (data[key] is not JArray received || locals == null)
                return;

            // Locals without a server id are skipped. Two locals with the same server id make
            // ToDictionary throw.
            var byServerId = locals.Where(l => serverId(l).HasValue).ToDictionary(l => serverId(l).Value);
            // Items with no integer id, or whose id has no local match, pass through as received.
            data[key] = new JArray(received.Select(item =>
                item["id"] is JValue { Type: JTokenType.Integer } id && byServerId.TryGetValue((long)id, out var local)
                    ? merged(toJson(local), (JObject)item) : item).ToArray());
        }

        private static JObject merged(JObject local, JObject received)
        {
            // Merges into local and returns it, leaving received unchanged.
            local.Merge(received, mergeSettings);
            return local;
        }
    }
}
