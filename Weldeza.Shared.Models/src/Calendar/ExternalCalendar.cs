/*
 * Describes an external calendar: its id, its name, whether it is selected, and the integration it
 * belongs to, both by id and as an object. Values are fixed once set through init accessors.
 */
using Weldeza.Shared;

namespace Weldeza.Shared.Models.Calendar
{
    public class ExternalCalendar : IExternalCalendar
    {
        public long Id { get; init; }

        public string Name { get; init; }

        public bool Selected { get; init; }

        public long IntegrationId { get; init; }

        public ExternalCalendarIntegration Integration { get; init; }
    }
}
