using System;
using System.Linq;
using Weldeza.Shared;

namespace Weldeza.Networking.NewsApi
{
    public class NewsItem
    {
        public Guid Id { get; }
        public string Title { get; }
        public string Url { get; }

        public NewsItem(Guid id, string title, string url)
        {
            Id = id;
            Title = title;
            Url = url;
        }
    }

    /// <summary>
    /// A news item with whom it is for: release channels (none means all), a version range and a
    /// time span (either end may be open).
    /// </summary>
    public class NewsItemWithMetadata
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string[] Channels { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }
        public DateTimeOffset? Start { get; set; }
        public DateTimeOffset? End { get; set; }

        public bool IsActiveForChannel(ReleaseChannel channel)
            => Channels == null || Channels.Length == 0 || Channels.Contains(channel.ToString(), StringComparer.OrdinalIgnoreCase);

        public bool IsActiveForVersion(Version version)
            => (MinVersion == null || version >= Version.Parse(MinVersion)) && (MaxVersion == null || version <= Version.Parse(MaxVersion));

        public bool IsActiveAtTimestamp(DateTimeOffset timestamp)
            => (Start == null || Start <= timestamp) && (End == null || timestamp < End);
    }
}
