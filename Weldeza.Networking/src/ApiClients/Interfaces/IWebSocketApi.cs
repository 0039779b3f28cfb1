using System;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Networking.ApiClients.Interfaces
{
    /// <summary>
    /// The socket connects when messages are first observed and reconnects whenever it drops,
    /// until <see cref="Disconnect"/>.
    /// </summary>
    public interface IWebSocketApi
    {
        /// <summary>
        /// Each message holds the entities that changed on the server.
        /// </summary>
        IObservable<ResponseBuilder> ObserveMessagesReceived();

        /// <summary>
        /// Fires when a connection opens after an earlier one was lost.
        /// </summary>
        IObservable<Unit> Reconnected { get; }

        IObservable<WebSocketError> Errors { get; }

        Task Disconnect();
    }
}
