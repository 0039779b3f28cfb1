/*
 * Abstract base for context attached to a time entry. Keying on TimeEntryId allows at most one
 * context per entry.
 */
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.TimeEntryContext
{
    internal abstract class TimeEntryContext
    {
        [Key]
        public long TimeEntryId { get; set; }
        public TimeEntry TimeEntry { get; set; }
    }
}
