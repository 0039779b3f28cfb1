using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.Network;
using Weldeza.Shared;

namespace Weldeza.Networking.ApiClients
{
    internal sealed class FeedbackApi : IFeedbackApi
    {
        private readonly ApiClient client;

        public FeedbackApi(ApiClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Files are read into memory, so the request can be sent again after a token refresh.
        /// </summary>
        public async Task<bool> Send(Email email, UserFeedback feedback)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(email.ToString()), "email" },
                { new StringContent(feedback.Subject ?? ""), "subject" },
                { new StringContent(feedback.Message ?? ""), "message" },
                { new StringContent(feedback.CreatedAt.ToString("o", CultureInfo.InvariantCulture)), "timestamp" }
            };
            foreach (var (key, value) in feedback.Values)
                form.Add(new StringContent(value ?? ""), $"data[{key}]");
            foreach (var path in feedback.Files)
                form.Add(new ByteArrayContent(await File.ReadAllBytesAsync(path)), "files[]", Path.GetFileName(path));

            return (await client.Send(HttpMethod.Post, "api/v9/feedback", form))?["ok"]?.Value<bool>() == true;
        }
    }
}
