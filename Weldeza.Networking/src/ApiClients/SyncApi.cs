using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Models;
using Weldeza.Networking.Network;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class SyncApi : ISyncApi
    {
        private readonly ApiClient client;

        public SyncApi(ApiClient client)
        {
            this.client = client;
        }

        public async Task<ISyncPullResponse> Pull(long? since = null)
            => (await client.Send(HttpMethod.Get, since == null ? "sync/pull" : $"sync/pull?since={since}")).As<PullResponse>();

        public async Task<ISyncPushResponse> Push(Guid requestId, Request request)
            => parse(await client.Send(HttpMethod.Post, $"sync/push/{requestId}", json(request.ToJson())));

        public async Task<ISyncPushResponse> OutstandingPush(Guid requestId)
            => parse(await client.Send(HttpMethod.Get, $"sync/push/{requestId}"));

        private static HttpContent json(JObject body)
            => new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json");

        private static ISyncPushResponse parse(JToken response) => new PushResponse
        {
            Workspaces = results<INetworkingWorkspace>(response, "workspaces"),
            Clients = results<INetworkingClient>(response, "clients"),
            Projects = results<INetworkingProject>(response, "projects"),
            Tasks = results<INetworkingTask>(response, "tasks"),
            Tags = results<INetworkingTag>(response, "tags"),
            Favorites = results<INetworkingFavorite>(response, "favorites"),
            Goals = results<INetworkingGoal>(response, "goals"),
            TimeEntries = results<INetworkingTimeEntry>(response, "time_entries"),
            TimeEntryInvitations = results<INetworkingSharedTimeEntryInvitation>(response, "time_entry_invitations"),
            ProjectPins = results<INetworkingProjectPin>(response, "project_pins"),
            User = response?["user"] is JObject user ? result<INetworkingUser>(user) : null,
            Preferences = response?["preferences"] is JObject preferences ? result<INetworkingPreferences>(preferences) : null
        };

        private static ImmutableList<IEntityActionResult<T>> results<T>(JToken response, string key)
            => (response?[key] as JArray ?? new JArray()).Select(action => entityResult<T>((JObject)action)).ToImmutableList();

        private static IEntityActionResult<T> entityResult<T>(JObject action)
        {
            var meta = action["meta"];
            var result = result<T>(action["payload"]);
            return (string)action["type"] switch
            {
                "create" => new CreateActionResult<T>((long)meta["client_assigned_id"], result),
                "update" => new UpdateActionResult<T>((long)meta["id"], result),
                "delete" => new DeleteActionResult<T>((long)meta["id"], result),
                var type => throw new FormatException($"Unknown push action type '{type}'.")
            };
        }

        private static IActionResult<T> result<T>(JToken payload)
        {
            if (payload?["success"]?.Value<bool>() != true)
            {
                var error = payload?["result"]?["error_message"];
                return new ErrorResult<T>(new ErrorMessage
                {
                    Code = (ErrorCode)(error?["code"]?.Value<int>() ?? 0),
                    DefaultMessage = (string)error?["default_message"] ?? "The server gave no reason."
                });
            }

            return payload["result"] is JObject entity ? new SuccessPayloadResult<T>(entity.As<T>()) : new SuccessResult<T>();
        }
    }
}
