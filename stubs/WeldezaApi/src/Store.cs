// Stands in for the Weldeza web API (part of the stand-in server): the in-memory state of users,
// organizations, workspaces and every synced entity, with the rules of pull and push.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace WeldezaApi;

internal sealed class ActionError(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

internal sealed record Session(long UserId, string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt);

internal sealed record AuthCode(long UserId, string Challenge, string RedirectUri);

internal sealed class Store
{
    public static readonly string[] Kinds =
    {
        "organizations", "workspaces", "clients", "projects", "tasks", "tags", "favorites", "goals",
        "time_entries", "shared_time_entry_invitations"
    };

    // Request list, entity kind, response list; in the order a push is applied (parents first).
    private static readonly (string Request, string Kind, string Response)[] pushOrder =
    {
        ("workspaces", "workspaces", "workspaces"), ("clients", "clients", "clients"),
        ("projects", "projects", "projects"), ("tasks", "tasks", "tasks"), ("tags", "tags", "tags"),
        ("favorites", "favorites", "favorites"), ("goals", "goals", "goals"),
        ("time_entries", "time_entries", "time_entries"),
        ("shared_time_entry_invitations", "shared_time_entry_invitations", "time_entry_invitations"),
        ("project_pins", "projects", "project_pins")
    };

    private static readonly Dictionary<string, string> references = new()
    {
        ["organization_id"] = "organizations", ["workspace_id"] = "workspaces", ["client_id"] = "clients",
        ["project_id"] = "projects", ["task_id"] = "tasks", ["tag_ids"] = "tags", ["project_ids"] = "projects",
        ["task_ids"] = "tasks", ["default_workspace_id"] = "workspaces"
    };

    private static readonly string[] serverFields = { "id", "at", "server_deleted_at", "user_id", "api_token", "email", "permissions" };

    // What the creator of an entity may do with it; the server decides, not the client.
    private static readonly Dictionary<string, string[]> ownerPermissions = new()
    {
        ["organizations"] = new[] { "manage_workspaces", "manage_favorites", "split_time_entry" },
        ["projects"] = new[] { "update_project", "remove_project", "archive_project" },
        ["favorites"] = new[] { "remove" },
        ["goals"] = new[] { "remove", "update" }
    };

    private static readonly string[] ownerWorkspacePermissions =
    {
        "create_private_projects", "create_public_projects", "create_clients", "create_tags",
        "set_favorites_as_public", "pin_projects", "update_project_privacy", "view_tasks", "use_billable_rates"
    };

    public readonly object Gate = new();
    public readonly Dictionary<long, JsonObject> Users = new();
    public readonly Dictionary<long, JsonObject> Preferences = new();
    public readonly Dictionary<string, Dictionary<long, JsonObject>> Entities = Kinds.ToDictionary(k => k, _ => new Dictionary<long, JsonObject>());
    public readonly Dictionary<long, HashSet<long>> Members = new();
    public readonly Dictionary<string, Session> AccessTokens = new();
    public readonly Dictionary<string, Session> RefreshTokens = new();
    public readonly Dictionary<string, AuthCode> Codes = new();
    public readonly Dictionary<(long, Guid), JsonObject> PushResults = new();
    public readonly Dictionary<long, List<JsonNode>> Timeline = new();
    public readonly List<JsonObject> Feedback = new();
    public readonly List<JsonNode> AnalyticsBatches = new();
    public readonly HashSet<string> WebLoginTokens = new();
    public TimeSpan TokenLifetime = TimeSpan.FromHours(1);
    private long lastId = 1000;

    public static DateTimeOffset Now => DateTimeOffset.UtcNow;

    public static string Stamp => Now.ToString("o");

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public JsonObject UserByEmail(string email)
        => Users.Values.FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A user joins the given workspace, or gets an organization and workspace of their own.
    /// </summary>
    public JsonObject CreateUser(string email, long? workspaceId = null)
    {
        var name = email.Split('@')[0];
        if (workspaceId == null)
        {
            var organization = add("organizations", new JsonObject { ["name"] = $"{name}'s organization" });
            var workspace = add("workspaces", newWorkspace($"{name}'s workspace", id(organization)));
            workspaceId = id(workspace);
        }

        var user = new JsonObject
        {
            ["id"] = ++lastId, ["api_token"] = NewToken(), ["default_workspace_id"] = workspaceId, ["email"] = email,
            ["fullname"] = name, ["beginning_of_week"] = 1, ["language"] = "en_US", ["image_url"] = "",
            ["timezone"] = "UTC", ["at"] = Stamp, ["authorization_updated_at"] = Stamp
        };
        Users[id(user)] = user;
        Preferences[id(user)] = newPreferences();
        member(workspaceId.Value).Add(id(user));
        return user;
    }

    public Session OpenSession(long userId)
    {
        var session = new Session(userId, NewToken(), NewToken(), Now + TokenLifetime);
        AccessTokens[session.AccessToken] = session;
        RefreshTokens[session.RefreshToken] = session;
        return session;
    }

    public void CloseSession(Session session)
    {
        AccessTokens.Remove(session.AccessToken);
        RefreshTokens.Remove(session.RefreshToken);
    }

    public bool IsVisible(long userId, string kind, JsonObject entity) => kind switch
    {
        "organizations" => Entities["workspaces"].Values.Any(w => ref_(w, "organization_id") == id(entity) && IsMember(userId, id(w))),
        "workspaces" => IsMember(userId, id(entity)),
        "time_entries" or "favorites" or "goals" or "shared_time_entry_invitations" => ref_(entity, "user_id") == userId,
        _ => IsMember(userId, ref_(entity, "workspace_id"))
    };

    public bool IsMember(long userId, long? workspaceId)
        => workspaceId is long w && Members.TryGetValue(w, out var users) && users.Contains(userId);

    /// <summary>
    /// Everything the user sees, or with a since stamp (unix seconds) only what changed from then
    /// on, deletions included.
    /// </summary>
    public JsonObject Pull(long userId, long? since)
    {
        bool changed(JsonObject e) => since == null ? e["server_deleted_at"] == null : at(e) >= since;
        var response = new JsonObject { ["server_time"] = Now.ToUnixTimeSeconds() };
        foreach (var kind in Kinds)
            response[kind] = new JsonArray(Entities[kind].Values.Where(e => IsVisible(userId, kind, e) && changed(e)).Select(e => e.DeepClone()).ToArray());
        response["user"] = since == null || at(Users[userId]) >= since ? Users[userId].DeepClone() : null;
        response["preferences"] = since == null || at(Preferences[userId]) >= since ? Preferences[userId].DeepClone() : null;
        return response;
    }

    /// <summary>
    /// Applies one push. Every list of the response is present; the changed entities are added
    /// to <paramref name="changes"/> for the websocket.
    /// </summary>
    public JsonObject Push(long userId, JsonObject request, List<(string Kind, JsonObject Entity)> changes)
    {
        var created = Kinds.ToDictionary(k => k, _ => new Dictionary<long, long>());
        var response = new JsonObject();
        foreach (var (requestList, kind, responseList) in pushOrder)
        {
            var actions = request[requestList] as JsonArray ?? new JsonArray();
            var pins = requestList == "project_pins";
            response[responseList] = new JsonArray(actions.Select(a => apply(userId, kind, (JsonObject)a, created, changes, pins)).ToArray());
        }

        response["preferences"] = request["preferences"] is JsonObject preferences
            ? merge(userId, Preferences[userId], preferences, created, changes, "preferences") : null;
        response["user"] = request["user"] is JsonObject user
            ? merge(userId, Users[userId], user, created, changes, "user") : null;
        return response;
    }

    private JsonObject apply(long userId, string kind, JsonObject action, Dictionary<string, Dictionary<long, long>> created,
        List<(string, JsonObject)> changes, bool pin)
    {
        var type = (string)action["type"];
        var meta = action["meta"] as JsonObject;
        var payload = action["payload"] as JsonObject;
        JsonObject result;
        try
        {
            result = type switch
            {
                "create" => success(create(userId, kind, meta, payload, created, changes)),
                "update" => update(userId, kind, ref_(meta, "id"), payload, created, changes, pin),
                "delete" => delete(userId, kind, ref_(meta, "id"), changes),
                _ => throw new ActionError(400, $"Unknown action type '{type}'.")
            };
        }
        catch (ActionError e)
        {
            result = new JsonObject
            {
                ["success"] = false,
                ["result"] = new JsonObject { ["error_message"] = new JsonObject { ["code"] = e.Code, ["default_message"] = e.Message } }
            };
        }

        return new JsonObject { ["type"] = type, ["meta"] = meta?.DeepClone(), ["payload"] = result };
    }

    private JsonObject create(long userId, string kind, JsonObject meta, JsonObject payload,
        Dictionary<string, Dictionary<long, long>> created, List<(string, JsonObject)> changes)
    {
        if (payload == null || kind == "shared_time_entry_invitations")
            throw new ActionError(400, $"Cannot create {kind} from this request.");

        var entity = (JsonObject)payload.DeepClone();
        resolve(entity, created);
        foreach (var field in serverFields)
            entity.Remove(field);

        if (kind == "workspaces")
        {
            var organizationId = ref_(entity, "organization_id") ?? ref_(Entities["workspaces"][ref_(Users[userId], "default_workspace_id").Value], "organization_id");
            entity = newWorkspace((string)entity["name"], organizationId.Value, entity);
        }
        else if (!IsMember(userId, ref_(entity, "workspace_id")))
            throw new ActionError(403, "No access to this workspace.");

        if (kind is "time_entries" or "favorites" or "goals")
            entity["user_id"] = userId;

        add(kind, entity);
        if (kind == "workspaces")
            member(id(entity)).Add(userId);
        if (ref_(meta, "client_assigned_id") is long localId)
            created[kind][localId] = id(entity);
        if (kind == "time_entries")
            share(userId, entity, changes);

        changes.Add((kind, entity));
        return entity;
    }

    private JsonObject update(long userId, string kind, long? entityId, JsonObject payload,
        Dictionary<string, Dictionary<long, long>> created, List<(string, JsonObject)> changes, bool pin)
    {
        var entity = find(userId, kind, entityId);
        if (payload == null)
            throw new ActionError(400, "An update needs a payload.");

        var changesFrom = (JsonObject)payload.DeepClone();
        resolve(changesFrom, created);
        foreach (var (key, value) in changesFrom)
        {
            if (!serverFields.Contains(key) && (!pin || key == "pinned"))
                entity[key] = value?.DeepClone();
        }

        entity["at"] = Stamp;
        if (kind == "time_entries" && changesFrom.ContainsKey("shared_with_user_ids"))
            share(userId, entity, changes);
        // The websocket tells of an update of a workspace, goal or project with the changed
        // properties only (the client fills in the rest from its own data); of others in full.
        var changed = new JsonObject();
        foreach (var key in new[] { "id", "at", "workspace_id", "user_id" }.Concat(changesFrom.Select(p => p.Key)).Distinct())
        {
            if (entity.ContainsKey(key))
                changed[key] = entity[key]?.DeepClone();
        }

        changes.Add((kind, kind is "workspaces" or "goals" or "projects" ? changed : entity));
        if (kind == "shared_time_entry_invitations" && (string)entity["status"] == "accepted")
            acceptInvitation(userId, entity, changes);

        return pin || kind == "shared_time_entry_invitations" ? success(null) : success(entity);
    }

    private JsonObject delete(long userId, string kind, long? entityId, List<(string, JsonObject)> changes)
    {
        var entity = find(userId, kind, entityId);
        entity["server_deleted_at"] = (entity["at"] = Stamp).DeepClone();
        changes.Add((kind, entity));
        return success(null);
    }

    private JsonObject merge(long userId, JsonObject target, JsonObject action, Dictionary<string, Dictionary<long, long>> created,
        List<(string, JsonObject)> changes, string kind)
    {
        if (action["payload"] is not JsonObject payload)
            return success(null);

        var values = (JsonObject)payload.DeepClone();
        resolve(values, created);
        foreach (var (key, value) in values)
        {
            if (!serverFields.Contains(key))
                target[key] = value?.DeepClone();
        }

        target["at"] = Stamp;
        changes.Add((kind, target));
        return success(target);
    }

    /// <summary>
    /// Invitees who share the workspace get an invitation (once), and the entry lists them.
    /// </summary>
    private void share(long userId, JsonObject timeEntry, List<(string, JsonObject)> changes)
    {
        var invited = (timeEntry["shared_with"] as JsonArray ?? new JsonArray()).Select(i => ref_((JsonObject)i, "user_server_id")).ToHashSet();
        var sharedWith = new JsonArray();
        foreach (var invitee in (timeEntry["shared_with_user_ids"] as JsonArray ?? new JsonArray()).Select(i => i.GetValue<long>()))
        {
            if (invitee == userId || !IsMember(invitee, ref_(timeEntry, "workspace_id")))
                continue;

            sharedWith.Add(new JsonObject { ["user_server_id"] = invitee, ["name"] = Users[invitee]["fullname"]?.DeepClone() });
            if (invited.Contains(invitee))
                continue;
            var invitation = add("shared_time_entry_invitations", new JsonObject
            {
                ["user_id"] = invitee, ["workspace_id"] = timeEntry["workspace_id"]?.DeepClone(),
                ["project_id"] = timeEntry["project_id"]?.DeepClone(), ["task_id"] = timeEntry["task_id"]?.DeepClone(),
                ["shared_by_user_server_id"] = userId, ["shared_by_user_name"] = Users[userId]["fullname"]?.DeepClone(),
                ["status"] = "pending",
                ["time_entry"] = new JsonObject
                {
                    ["description"] = timeEntry["description"]?.DeepClone(), ["at"] = Stamp,
                    ["start"] = timeEntry["start"]?.DeepClone(), ["duration"] = timeEntry["duration"]?.DeepClone(),
                    ["is_billable"] = timeEntry["billable"]?.DeepClone(), ["workspace_id"] = timeEntry["workspace_id"]?.DeepClone(),
                    ["project_id"] = timeEntry["project_id"]?.DeepClone(), ["task_id"] = timeEntry["task_id"]?.DeepClone(),
                    ["tags_ids"] = timeEntry["tag_ids"]?.DeepClone()
                }
            });
            changes.Add(("shared_time_entry_invitations", invitation));
        }

        timeEntry["shared_with"] = sharedWith;
    }

    private void acceptInvitation(long userId, JsonObject invitation, List<(string, JsonObject)> changes)
    {
        var shared = (JsonObject)invitation["time_entry"];
        var timeEntry = add("time_entries", new JsonObject
        {
            ["user_id"] = userId, ["workspace_id"] = shared["workspace_id"]?.DeepClone(),
            ["project_id"] = shared["project_id"]?.DeepClone(), ["task_id"] = shared["task_id"]?.DeepClone(),
            ["description"] = shared["description"]?.DeepClone(), ["start"] = shared["start"]?.DeepClone(),
            ["duration"] = shared["duration"]?.DeepClone(), ["billable"] = shared["is_billable"]?.DeepClone() ?? false,
            ["tag_ids"] = shared["tags_ids"]?.DeepClone() ?? new JsonArray()
        });
        invitation["server_deleted_at"] = Stamp;
        changes.Add(("time_entries", timeEntry));
    }

    /// <summary>
    /// References to entities created earlier in the same push come as the negated local id.
    /// </summary>
    private static void resolve(JsonObject entity, Dictionary<string, Dictionary<long, long>> created)
    {
        long resolved(string kind, long value)
            => value >= 0 ? value
                : created[kind].TryGetValue(-value, out var serverId) ? serverId
                : throw new ActionError(400, $"Unknown {kind} reference {value}.");

        foreach (var (field, kind) in references)
        {
            if (entity[field] is JsonArray ids)
                entity[field] = new JsonArray(ids.Select(i => (JsonNode)resolved(kind, i.GetValue<long>())).ToArray());
            else if (ref_(entity, field) is long value)
                entity[field] = resolved(kind, value);
        }
    }

    private JsonObject find(long userId, string kind, long? entityId)
        => entityId is long i && Entities[kind].TryGetValue(i, out var e) && IsVisible(userId, kind, e) && e["server_deleted_at"] == null
            ? e : throw new ActionError(404, $"No {kind} with id {entityId}.");

    private JsonObject add(string kind, JsonObject entity)
    {
        if (ownerPermissions.TryGetValue(kind, out var permissions))
            entity["permissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray());
        entity["id"] = ++lastId;
        entity["at"] = Stamp;
        entity["server_deleted_at"] = null;
        return Entities[kind][lastId] = entity;
    }

    private static JsonObject newWorkspace(string name, long organizationId, JsonObject given = null)
    {
        var workspace = given ?? new JsonObject();
        workspace["name"] = name;
        workspace["organization_id"] = organizationId;
        workspace["permissions"] = new JsonArray(ownerWorkspacePermissions.Select(p => (JsonNode)p).ToArray());
        return workspace;
    }

    /// <summary>
    /// The preferences a new account starts with; what is not listed starts as false, 0 or the
    /// first choice.
    /// </summary>
    private static JsonObject newPreferences() => new()
    {
        ["time_of_day_format"] = "H:mm", ["date_format"] = "MM/dd/yyyy", ["duration_format"] = "improved",
        ["collapse_time_entries"] = true, ["reminder_interval_in_minutes"] = 60, ["reminder_period"] = "09:00-17:00",
        ["reminder_days"] = "Monday,Tuesday,Wednesday,Thursday,Friday", ["idle_detection_enabled"] = true,
        ["idle_detection_interval_in_minutes"] = 5, ["stop_continue_keyboard_shortcut"] = "", ["stop_start_keyboard_shortcut"] = "",
        ["show_hide_weldeza_keyboard_shortcut"] = "", ["pomodoro_focus_interval_in_minutes"] = 25,
        ["pomodoro_break_interval_in_minutes"] = 5, ["pomodoro_countdown_timer"] = true, ["pomodoro_show_notifications"] = true,
        ["pomodoro_global_sound_enabled"] = true, ["pomodoro_focus_sound"] = "Ticking", ["is_goals_view_visible"] = true, ["autotracking_rules"] = new JsonArray(),
        ["run_app_on_startup"] = true, ["project_shortcut_enabled"] = true, ["tags_shortcut_enabled"] = true,
        ["sharing_shortcut_enabled"] = true, ["time_entry_ghost_suggestions_enabled"] = true, ["is_summary_total_view_visible"] = true,
        ["is_goals_view_expanded"] = true, ["activity_timeline_grouping_method"] = "dynamic",
        ["at"] = Stamp
    };

    private HashSet<long> member(long workspaceId)
        => Members.TryGetValue(workspaceId, out var users) ? users : Members[workspaceId] = new HashSet<long>();

    private static JsonObject success(JsonObject result)
        => result == null ? new JsonObject { ["success"] = true } : new JsonObject { ["success"] = true, ["result"] = result.DeepClone() };

    private static long id(JsonObject entity) => entity["id"].GetValue<long>();

    private static long? ref_(JsonObject entity, string field)
        => entity?[field] is JsonValue v && v.TryGetValue<long>(out var l) ? l : null;

    private static long at(JsonObject entity) => DateTimeOffset.Parse((string)entity["at"]).ToUnixTimeSeconds();
}
