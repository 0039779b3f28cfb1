using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Task = Weldeza.Shared.Models.Task;

namespace Weldeza.Networking.Sync.Push
{
    /// <summary>
    /// Turns the local changes into push actions. Creations carry the whole entity, updates only
    /// the properties changed locally; deletions of entities the server never had are left out.
    /// </summary>
    public sealed class PushRequestBuilder
    {
        private readonly string userAgent;
        /// <summary>
        /// One list per kind. Calling the same method again adds to the list rather than replacing
        /// it.
        /// </summary>
        private readonly Dictionary<string, List<IPushAction>> actions = new Dictionary<string, List<IPushAction>>();
        /// <summary>
        /// Only one preferences action is kept. A later UpdatePreferences call with preferences
        /// overwrites the earlier one.
        /// </summary>
        private IPushAction preferences;

        public PushRequestBuilder(string userAgent)
        {
            this.userAgent = userAgent;
        }

        /// <summary>
        /// Each kind is keyed by the name of the Request property it fills, so Build finds it under
        /// the same key.
        /// </summary>
        public void CreateWorkspaces(ImmutableList<Workspace> workspaces) => create(nameof(Request.Workspaces), workspaces, Wire.Workspace);

        public void CreateClients(ImmutableList<Client> clients) => create(nameof(Request.Clients), clients, Wire.Client);

        public void CreateProjects(ImmutableList<Project> projects) => create(nameof(Request.Projects), projects, Wire.Project);

        /// <summary>
        /// Pinned is not in this list. Pins travel separately through UpdateProjectPins under their
        /// own kind.
        /// </summary>
        public void UpdateProjects(ImmutableList<Project> projects)
            => update(nameof(Request.Projects), projects, p => p.Workspace, p => changed(Wire.Project(p),
                ("name", p.NameSyncStatus), ("is_private", p.IsPrivateSyncStatus), ("active", p.IsActiveSyncStatus),
                ("color", p.ColorSyncStatus), ("client_id", p.ClientIdSyncStatus)));

        public void CreateTasks(ImmutableList<Task> tasks) => create(nameof(Request.Tasks), tasks, Wire.Task);

        public void CreateTags(ImmutableList<Tag> tags) => create(nameof(Request.Tags), tags, Wire.Tag);

        public void CreateFavorites(ImmutableList<Favorite> favorites) => create(nameof(Request.Favorites), favorites, Wire.Favorite);

        public void DeleteFavorites(ImmutableList<Favorite> favorites) => delete(nameof(Request.Favorites), favorites, f => f.Workspace);

        /// <summary>
        /// Only creations get created_with. Updates of time entries never send it.
        /// </summary>
        public void CreateTimeEntries(ImmutableList<TimeEntry> timeEntries)
            => create(nameof(Request.TimeEntries), timeEntries, t => withCreatedWith(Wire.TimeEntry(t)));

        /// <summary>
        /// workspace_id is among the changeable keys, while the meta's workspace also comes from
        /// t.Workspace.
        /// </summary>
        public void UpdateTimeEntries(ImmutableList<TimeEntry> timeEntries)
            => update(nameof(Request.TimeEntries), timeEntries, t => t.Workspace, t => changed(Wire.TimeEntry(t),
                ("description", t.DescriptionSyncStatus), ("duration", t.DurationSyncStatus), ("billable", t.IsBillableSyncStatus),
                ("project_id", t.ProjectIdSyncStatus), ("task_id", t.TaskIdSyncStatus), ("start", t.StartSyncStatus),
                ("tag_ids", t.TagsIdsSyncStatus), ("workspace_id", t.WorkspaceIdSyncStatus),
                ("shared_with_user_ids", t.SharedWithServerUserIdsSyncStatus)));

        public void DeleteTimeEntries(ImmutableList<TimeEntry> timeEntries) => delete(nameof(Request.TimeEntries), timeEntries, t => t.Workspace);

        public void CreateGoals(ImmutableList<Goal> goals) => create(nameof(Request.Goals), goals, Wire.Goal);

        public void UpdateGoals(ImmutableList<Goal> goals)
            => update(nameof(Request.Goals), goals, g => g.Workspace, g => changed(Wire.Goal(g),
                ("name", g.NameSyncStatus), ("icon", g.IconSyncStatus), ("target_seconds", g.TargetSyncStatus),
                ("comparison", g.ComparisonSyncStatus), ("end_date", g.EndDateSyncStatus), ("last_notified_at", g.LastNotifiedAtSyncStatus)));

        public void DeleteGoals(ImmutableList<Goal> goals) => delete(nameof(Request.Goals), goals, g => g.Workspace);

        /// <summary>
        /// Invitations send their status and nothing else.
        /// </summary>
        public void ResolveSharedTimeEntryInvitations(ImmutableList<SharedTimeEntryInvitation> invitations)
            => update(nameof(Request.SharedTimeEntryInvitations), invitations, i => i.Workspace,
                i => new JObject { ["status"] = Network.Json.ToToken(i.Status) });

        public void UpdateProjectPins(ImmutableList<Project> projects)
            => update(nameof(Request.ProjectPins), projects, p => p.Workspace, p => new JObject { ["pinned"] = p.IsPinned });

        /// <summary>
        /// Without preferences (nothing changed) no action is added.
        /// </summary>
        public void UpdatePreferences(PreferencesPushRequest request)
        {
            // A null request or null preferences leaves any earlier preferences action in place.
            if (request?.Preferences is not Preferences local)
                return;

            var payload = Wire.Preferences(local, changedOnly: true);
            // Project and task default travel as one object when either changed. The workspace
            // comes from the project, otherwise from the task. Only server ids are sent here, so
            // an unsynced project or task is sent as null.
            if (local.DefaultProjectIdSyncStatus != PropertySyncStatus.InSync || local.DefaultTaskIdSyncStatus != PropertySyncStatus.InSync)
            {
                payload["default_project_task"] = new JObject
                {
                    ["workspace_id"] = request.DefaultProject?.Workspace?.ServerId ?? request.DefaultTask?.Workspace?.ServerId,
                    ["project_id"] = request.DefaultProject?.ServerId,
                    ["task_id"] = request.DefaultTask?.ServerId
                };
            }

            // The rules are sent as a whole list. A null list leaves the key out, while an empty
            // list sends [].
            if (request.AutotrackingRules != null)
                payload["autotracking_rules"] = new JArray(request.AutotrackingRules.Select(Wire.AutotrackingRule).ToArray());

            // Preferences have no id, so there is no meta.
            preferences = new PushAction(ActionType.Update, null, payload);
        }

        /// <summary>
        /// Each property gets a copy of its list, so Build can be called again and later additions
        /// do not change an earlier Request. Kinds never added come out empty.
        /// </summary>
        public Request Build() => new Request
        {
            Workspaces = of(nameof(Request.Workspaces)), Clients = of(nameof(Request.Clients)), Projects = of(nameof(Request.Projects)),
            Tasks = of(nameof(Request.Tasks)), Tags = of(nameof(Request.Tags)), Favorites = of(nameof(Request.Favorites)),
            Goals = of(nameof(Request.Goals)), TimeEntries = of(nameof(Request.TimeEntries)),
            SharedTimeEntryInvitations = of(nameof(Request.SharedTimeEntryInvitations)), ProjectPins = of(nameof(Request.ProjectPins)),
            Preferences = preferences
        };

        /// <summary>
        /// Writes into the given object and returns that same object.
        /// </summary>
        private JObject withCreatedWith(JObject timeEntry)
        {
            timeEntry["created_with"] = userAgent;
            return timeEntry;
        }

        /// <summary>
        /// Copies from the full wire form only the keys whose status is not InSync. If only name
        /// and color changed, the result is {"name": …, "color": …}. If nothing changed, the object
        /// is empty but the update action is still added. Each key must be one Wire writes, or its
        /// value comes out as null.
        /// </summary>
        private static JObject changed(JObject entity, params (string Key, PropertySyncStatus Status)[] properties)
            => new JObject(properties.Where(p => p.Status != PropertySyncStatus.InSync).Select(p => new JProperty(p.Key, entity[p.Key])));

        /// <summary>
        /// Creations are matched by the local id, not the server id. A null list adds nothing.
        /// </summary>
        private void create<T>(string kind, IEnumerable<T> entities, Func<T, JObject> payload) where T : IServerEntity
            => add(kind, entities?.Select(e => new PushAction(ActionType.Create, new CreateMeta(e.Id), payload(e))));

        /// <summary>
        /// Entities without a server id are skipped, because an update must name the server id.
        /// </summary>
        private void update<T>(string kind, IEnumerable<T> entities, Func<T, Workspace> workspace, Func<T, JObject> payload) where T : IServerEntity
            => add(kind, entities?.Where(e => e.ServerId.HasValue)
                .Select(e => new PushAction(ActionType.Update, meta(e, workspace(e)), payload(e))));

        private void delete<T>(string kind, IEnumerable<T> entities, Func<T, Workspace> workspace) where T : IServerEntity
            => add(kind, entities?.Where(e => e.ServerId.HasValue)
                .Select(e => new PushAction(ActionType.Delete, meta(e, workspace(e)), null)));

        /// <summary>
        /// A workspace without a server id is sent as 0. Callers must only pass entities that have
        /// a server id.
        /// </summary>
        private static ModificationMeta meta(IServerEntity entity, Workspace workspace)
            => new ModificationMeta(entity.ServerId.Value, workspace?.ServerId ?? 0);

        private void add(string kind, IEnumerable<IPushAction> newActions)
        {
            // The list is created even when nothing is added, so an empty kind still has a key.
            if (!actions.TryGetValue(kind, out var list))
                actions[kind] = list = new List<IPushAction>();
            list.AddRange(newActions ?? Enumerable.Empty<IPushAction>());
        }

        private ImmutableList<IPushAction> of(string kind)
            => actions.TryGetValue(kind, out var list) ? list.ToImmutableList() : ImmutableList<IPushAction>.Empty;
    }
}
