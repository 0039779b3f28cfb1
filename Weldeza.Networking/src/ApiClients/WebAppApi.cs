using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Network;
using Weldeza.Shared.Models;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class WebAppApi : IWebAppApi
    {
        private readonly ApiClient client;

        public WebAppApi(ApiClient client)
        {
            this.client = client;
        }

        public async Task<string> GetUrl(WebAppDestination destination)
            => (string)(await client.Send(HttpMethod.Post, "api/v9/me/web_link", new JObject { ["destination"] = Json.ToToken(destination) }))?["url"];

        public string GetDetailedReportsUrl(long workspaceServerId, DateTime from, DateTime to, bool? billable,
            IEnumerable<long> projectServerIds, IEnumerable<long> tagServerIds)
        {
            var query = new List<string>();
            if (billable.HasValue)
                query.Add($"billable={(billable.Value ? "true" : "false")}");
            if (projectServerIds?.Any() == true)
                query.Add($"projects={string.Join(",", projectServerIds)}");
            if (tagServerIds?.Any() == true)
                query.Add($"tags={string.Join(",", tagServerIds)}");

            var path = $"webapp/reports/detailed/{workspaceServerId}/from/{from:yyyy-MM-dd}/to/{to:yyyy-MM-dd}";
            return client.Url(query.Count == 0 ? path : $"{path}?{string.Join("&", query)}").AbsoluteUri;
        }
    }
}
