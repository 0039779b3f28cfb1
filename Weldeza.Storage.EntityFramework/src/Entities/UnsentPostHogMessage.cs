using System;
using System.Collections.Generic;

namespace Weldeza.Storage.EntityFramework.Entities
{
    /// <summary>
    /// An analytics event queued until it is sent; RetryAttempts counts the tries so far.
    /// </summary>
    internal class UnsentPostHogMessage : IEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public int RetryAttempts { get; set; }
    }
}
