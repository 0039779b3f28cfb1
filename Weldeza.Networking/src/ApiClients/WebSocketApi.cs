using System;
using System.IO;
using System.Net.WebSockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Networking.Exceptions;
using Weldeza.Networking.Network;
using Weldeza.Networking.Network.Proxy;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Shared;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Models.Settings;
using WebSocketError = Weldeza.Shared.Analytics.Sync.WebSocketError;

namespace Weldeza.Networking.ApiClients
{
    /// <summary>
    /// One connection shared by all subscribers. It opens on the first subscription with the
    /// access token of that moment, and after a drop it reconnects (waiting 1 s, doubling up to
    /// a minute) with the token and proxy settings of that moment.
    /// </summary>
    internal sealed class WebSocketApi : IWebSocketApi
    {
        private static readonly TimeSpan firstRetryDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan lastRetryDelay = TimeSpan.FromMinutes(1);

        private readonly ApiConfiguration configuration;
        private readonly IObservableValue<ProxySettings> proxySettings;
        private readonly Subject<Unit> reconnected = new Subject<Unit>();
        private readonly Subject<WebSocketError> errors = new Subject<WebSocketError>();
        private readonly IObservable<ResponseBuilder> messages;
        private readonly CancellationTokenSource disconnected = new CancellationTokenSource();

        public IObservable<Unit> Reconnected => reconnected.AsObservable();

        public IObservable<WebSocketError> Errors => errors.AsObservable();

        public WebSocketApi(ApiConfiguration configuration, IObservableValue<ProxySettings> proxySettings)
        {
            this.configuration = configuration;
            this.proxySettings = proxySettings;
            messages = Observable.Create<ResponseBuilder>((observer, cancellation) => run(observer, cancellation))
                .Publish()
                .RefCount();
        }

        public IObservable<ResponseBuilder> ObserveMessagesReceived() => messages;

        public Task Disconnect()
        {
            disconnected.Cancel();
            return Task.CompletedTask;
        }

        private async Task run(IObserver<ResponseBuilder> observer, CancellationToken unsubscribed)
        {
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(unsubscribed, disconnected.Token);
            var wasConnected = false;
            var delay = firstRetryDelay;
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    using var socket = new ClientWebSocket();
                    socket.Options.CollectHttpResponseDetails = true;
                    if (proxySettings?.CurrentValue is { } settings)
                        socket.Options.ApplyProxySettings(settings);
                    if (configuration.Credentials?.AccessToken is string token)
                        socket.Options.SetRequestHeader("Authorization", $"Bearer {token}");
                    if (configuration.UserAgent != null)
                        socket.Options.SetRequestHeader("User-Agent", configuration.UserAgent.ToString());

                    await connect(socket, stop.Token);
                    if (wasConnected)
                        reconnected.OnNext(Unit.Default);
                    wasConnected = true;
                    delay = firstRetryDelay;

                    await receive(socket, observer, stop.Token);
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception e)
                {
                    errors.OnNext(new WebSocketError(e, null));
                }

                try
                {
                    await Task.Delay(delay, stop.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, lastRetryDelay.Ticks));
            }
        }

        private async Task connect(ClientWebSocket socket, CancellationToken cancellation)
        {
            var root = configuration.Root;
            var uri = new UriBuilder(new Uri(root, "ws")) { Scheme = root.Scheme == Uri.UriSchemeHttps ? "wss" : "ws" }.Uri;
            try
            {
                await socket.ConnectAsync(uri, cancellation);
            }
            catch (WebSocketException e) when ((int)socket.HttpStatusCode >= 400)
            {
                throw ApiException.For(System.Net.Http.HttpMethod.Get, uri, socket.HttpStatusCode, e.Message);
            }
        }

        private async Task receive(ClientWebSocket socket, IObserver<ResponseBuilder> observer, CancellationToken cancellation)
        {
            var buffer = new byte[16 * 1024];
            while (socket.State == WebSocketState.Open)
            {
                using var text = new MemoryStream();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, cancellation);
                    text.Write(buffer, 0, received.Count);
                } while (!received.EndOfMessage);

                if (received.MessageType == WebSocketMessageType.Close)
                    return;

                try
                {
                    var message = Json.Deserialize<JObject>(Encoding.UTF8.GetString(text.ToArray()));
                    if ((string)message?["type"] == "sync" && message["data"] is JObject data)
                        observer.OnNext(new ResponseBuilder(data));
                }
                catch (Newtonsoft.Json.JsonException e)
                {
                    errors.OnNext(new WebSocketError(e, SyncErrorType.ApiError));
                }
            }
        }
    }
}
