/*
 * Entity for one connected external calendar account, identified by an email and a provider
 * string, holding the list of calendars read from it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.Calendar
{
    internal class ExternalCalendarIntegration
    {
        [Key]
        public long Id { get; set; }
        public string Email { get; set; }
        public string Provider { get; set; }
        public List<ExternalCalendar> Calendars { get; set; }
    }
}
