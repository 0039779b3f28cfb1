/*
 * Proxy choice: no proxy, the system proxy, or a custom proxy.
 */
namespace Weldeza.Shared.Models.Settings;

public enum ProxyMethod
{
    None,
    SystemProxy,
    CustomProxy
}
