using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Networking.Network.Proxy
{
    public static class ProxyExtensions
    {
        /// <summary>
        /// None goes direct, SystemProxy uses the system's settings, CustomProxy the given host
        /// and port (with credentials when a user name is set).
        /// </summary>
        public static void ApplyProxySettings(this HttpClientHandler handler, ProxySettings settings)
        {
            handler.Proxy = proxyFor(settings);
            handler.UseProxy = handler.Proxy != null;
        }

        /// <summary>
        /// A websocket does not go through the HttpClient's handler, so it takes the same proxy
        /// and, with IgnoreSSL, accepts any server certificate as that handler does.
        /// </summary>
        public static void ApplyProxySettings(this ClientWebSocketOptions options, ProxySettings settings)
        {
            options.Proxy = proxyFor(settings);
            if (settings?.IgnoreSSL == true)
                options.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        }

        private static IWebProxy proxyFor(ProxySettings settings)
        {
            switch (settings?.Method)
            {
                case ProxyMethod.CustomProxy when settings.Credentials?.Host is { Length: > 0 } host:
                    var proxy = new WebProxy(host, settings.Credentials.Port);
                    if (!string.IsNullOrEmpty(settings.Credentials.UserName))
                        proxy.Credentials = new NetworkCredential(settings.Credentials.UserName, settings.Credentials.Password);
                    return proxy;
                case ProxyMethod.SystemProxy:
                    return HttpClient.DefaultProxy;
                default:
                    return null;
            }
        }
    }
}
