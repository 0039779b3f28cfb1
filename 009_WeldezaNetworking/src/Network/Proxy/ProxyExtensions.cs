using System.Net;
using System.Net.Http;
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
            switch (settings?.Method)
            {
                case ProxyMethod.CustomProxy when settings.Credentials?.Host is { Length: > 0 } host:
                    var proxy = new WebProxy(host, settings.Credentials.Port);
                    if (!string.IsNullOrEmpty(settings.Credentials.UserName))
                        proxy.Credentials = new NetworkCredential(settings.Credentials.UserName, settings.Credentials.Password);
                    handler.Proxy = proxy;
                    handler.UseProxy = true;
                    break;
                case ProxyMethod.SystemProxy:
                    handler.Proxy = HttpClient.DefaultProxy;
                    handler.UseProxy = true;
                    break;
                default:
                    handler.UseProxy = false;
                    break;
            }
        }
    }
}
