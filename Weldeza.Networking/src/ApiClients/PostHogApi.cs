using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Networking.Exceptions;
using Weldeza.Networking.Network;
using Weldeza.Shared.Analytics.PostHog;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class PostHogApi : IPostHogApi
    {
        private readonly ApiClient client;

        public PostHogApi(ApiClient client)
        {
            this.client = client;
        }

        public async Task CaptureEvents(PostHogEvent[] events)
        {
            var batch = new JObject
            {
                ["batch"] = new JArray(events.Select(e => new JObject
                {
                    ["event"] = e.Name, ["distinct_id"] = e.UserId?.ToString() ?? "anonymous",
                    ["timestamp"] = Json.ToToken(e.TimeStamp), ["properties"] = JObject.FromObject(e.Properties)
                }).ToArray())
            };
            var content = new StringContent(batch.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            try
            {
                await client.SendRaw(HttpMethod.Post, client.Url("posthog/batch"), content, wrapNetworkErrors: false);
            }
            catch (BadRequestException e)
            {
                throw new PostHogApiBadRequestException(e.ResponseBody);
            }
        }
    }
}
