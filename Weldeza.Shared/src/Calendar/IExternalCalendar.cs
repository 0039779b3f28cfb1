/*
 * Read-only shape of one external calendar, tied to its integration through IntegrationId.
 */
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Shared.Models.Calendar;

public interface IExternalCalendar
{
    long Id { get; }
    string Name { get; }
    bool Selected { get; }
    long IntegrationId { get; }
}
