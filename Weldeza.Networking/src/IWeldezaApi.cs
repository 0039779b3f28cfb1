using Weldeza.Networking.ApiClients;
using Weldeza.Networking.ApiClients.Interfaces;

namespace Weldeza.Networking
{
    /// <summary>
    /// The Weldeza web API as one signed-in (or anonymous) client sees it. The object behind it is
    /// also an <see cref="IApiServiceLevelProvider"/>.
    /// </summary>
    public interface IWeldezaApi
    {
        ISyncApi SyncApi { get; }
        IWebSocketApi WebSocketApi { get; }
        IWebAppApi WebApp { get; }
        IPostHogApi PostHog { get; }
        IUserApi User { get; }
        ITimelineActivityApi TimelineActivity { get; }
        IWorkspacesApi Workspaces { get; }
        IFeedbackApi Feedback { get; }
        IExternalCalendarsApi ExternalCalendars { get; }
    }

    /// <summary>
    /// What can be reached before signing in.
    /// </summary>
    public interface IUnauthenticatedWeldezaApiProvider
    {
        IAccountsApi Accounts { get; }
    }
}
