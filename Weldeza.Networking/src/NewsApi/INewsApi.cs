using System.Collections.Immutable;
using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Networking.Network;

namespace Weldeza.Networking.NewsApi
{
    public interface INewsApi
    {
        /// <summary>
        /// News of the environment's server, read without signing in.
        /// </summary>
        static INewsApi Create(ApiEnvironment environment) => new NewsApiClient(ApiRoot.For(environment), new HttpClient());

        /// <summary>
        /// Every news item with the channels, versions and time span it is meant for.
        /// </summary>
        Task<ImmutableList<NewsItemWithMetadata>> FetchNews();
    }

    internal sealed class NewsApiClient(System.Uri root, HttpClient httpClient) : INewsApi
    {
        public async Task<ImmutableList<NewsItemWithMetadata>> FetchNews()
        {
            var response = await httpClient.GetAsync(new System.Uri(root, "news.json"));
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw Exceptions.ApiException.For(HttpMethod.Get, response.RequestMessage?.RequestUri, response.StatusCode, body);

            return Json.Deserialize<ImmutableList<NewsItemWithMetadata>>(body) ?? ImmutableList<NewsItemWithMetadata>.Empty;
        }
    }
}
