/*
 * Entity for one calendar of an external calendar integration. It keeps the calendar's name,
 * whether it is selected, the owning integration's key and the events stored for it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.Calendar
{
    internal class ExternalCalendar
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
        public long IntegrationId { get; set; }
        public ExternalCalendarIntegration Integration { get; set; }
        public List<ExternalCalendarEvent> Events { get; set; }
    }
}
