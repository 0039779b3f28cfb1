using System;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// One recorded stretch of activity: the window title and program file in use, or idle time.
    /// </summary>
    internal class TimelineEvent : IEntity
    {
        public long Id { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public string Title { get; set; }
        public string Filename { get; set; }
        public bool Idle { get; set; }
    }
}
