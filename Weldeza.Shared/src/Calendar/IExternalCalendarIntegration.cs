/*
 * Read-only shape of one linked calendar account, with its id, email and provider.
 */
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Shared.Models.Calendar;

public interface IExternalCalendarIntegration
{
    long Id { get; }
    string Email { get; }
    string Provider { get; }
}
