/*
 * Proxy configuration whose Default is the shared SystemProxy instance with empty credentials.
 */
namespace Weldeza.Shared.Models.Settings;

public record ProxySettings(ProxyMethod Method, ProxyCredentials Credentials, bool IgnoreSSL)
{
    /// <summary>
    /// Built once, so every read returns the same instance.
    /// </summary>
    public static ProxySettings SystemProxy { get; } =
        new ProxySettings(ProxyMethod.SystemProxy, new ProxyCredentials("", 0, "", ""), false);

    public static ProxySettings Default => SystemProxy;
}
