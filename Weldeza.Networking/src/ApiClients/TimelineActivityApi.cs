using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models;
using Task = System.Threading.Tasks.Task;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class TimelineActivityApi : ITimelineActivityApi
    {
        private readonly ApiClient client;

        public TimelineActivityApi(ApiClient client)
        {
            this.client = client;
        }

        public async Task<bool> Post(IEnumerable<TimelineEvent> timelineEvents)
        {
            var events = new JArray((timelineEvents ?? Enumerable.Empty<TimelineEvent>()).Select(e => new JObject
            {
                ["start_time"] = Json.ToToken(e.StartTime), ["end_time"] = Json.ToToken(e.EndTime),
                ["filename"] = e.Filename, ["title"] = e.Title, ["idle"] = e.Idle
            }).ToArray());
            return (await client.Send(HttpMethod.Post, "api/v9/timeline", events))?["success"]?.Value<bool>() == true;
        }

        public Task DeleteAll() => client.Send(HttpMethod.Delete, "api/v9/timeline");
    }
}
