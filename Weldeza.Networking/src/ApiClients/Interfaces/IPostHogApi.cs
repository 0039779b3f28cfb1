using System.Threading.Tasks;
using Weldeza.Shared.Analytics.PostHog;

namespace Weldeza.Networking.ApiClients.Interfaces
{
    /// <summary>
    /// Network failures come out as they are (HttpRequestException, TaskCanceledException); a
    /// rejected batch as PostHogApiBadRequestException.
    /// </summary>
    public interface IPostHogApi
    {
        Task CaptureEvents(PostHogEvent[] events);
    }
}
