using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Weldeza.Networking
{
    /// <summary>
    /// Feedback to send: the text, files to attach and named values about the installation.
    /// Each With… returns a new instance.
    /// </summary>
    public sealed class UserFeedback
    {
        public string Subject { get; }
        public string Message { get; }
        public DateTimeOffset CreatedAt { get; }
        /// <summary>
        /// Only the With… methods set these, each on a fresh copy.
        /// </summary>
        public ImmutableList<string> Files { get; private init; } = ImmutableList<string>.Empty;
        public ImmutableDictionary<string, string> Values { get; private init; } = ImmutableDictionary<string, string>.Empty;

        public UserFeedback(string subject, string message, DateTimeOffset createdAt)
        {
            Subject = subject;
            Message = message;
            CreatedAt = createdAt;
        }

        /// <summary>
        /// Paths are appended in order and duplicates are kept. Null adds nothing.
        /// </summary>
        public UserFeedback WithFiles(IEnumerable<string> paths)
            => new UserFeedback(Subject, Message, CreatedAt) { Files = Files.AddRange(paths ?? Enumerable.Empty<string>()), Values = Values };

        /// <summary>
        /// An existing key gets the new value. ImmutableDictionary throws on a null key.
        /// </summary>
        public UserFeedback WithValue(string key, string value)
            => new UserFeedback(Subject, Message, CreatedAt) { Files = Files, Values = Values.SetItem(key, value) };
    }
}
