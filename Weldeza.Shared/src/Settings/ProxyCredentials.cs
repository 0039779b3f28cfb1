/*
 * Positional record holding proxy host, port, user name and password.
 */
namespace Weldeza.Shared.Models.Settings;

public record ProxyCredentials(string Host, int Port, string UserName, string Password);
