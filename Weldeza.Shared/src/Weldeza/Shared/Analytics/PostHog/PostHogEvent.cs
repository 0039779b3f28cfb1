using System;
using System.Collections.Generic;

namespace Weldeza.Shared.Analytics.PostHog
{
    /// <summary>
    /// One event as sent to PostHog; UserId is null for events tracked while nobody is signed in.
    /// </summary>
    public class PostHogEvent
    {
        public long? UserId { get; }
        public string Name { get; }
        public DateTimeOffset TimeStamp { get; }
        public Dictionary<string, string> Properties { get; }

        public PostHogEvent(long? userId, string name, DateTimeOffset timeStamp, Dictionary<string, string> properties)
        {
            UserId = userId;
            Name = name;
            TimeStamp = timeStamp;
            Properties = properties ?? new Dictionary<string, string>();
        }
    }
}
