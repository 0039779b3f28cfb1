/*
 * Holds an external calendar integration's id, email and provider name, all set once at
 * initialization.
 */
using Weldeza.Shared;

namespace Weldeza.Shared.Models.Calendar
{
    public class ExternalCalendarIntegration : IExternalCalendarIntegration
    {
        public long Id { get; init; }

        public string Email { get; init; }

        public string Provider { get; init; }
    }
}
